using System.IO;

namespace RalteVia.DataSources
{
    /// <summary>
    /// The point-of-sale program asks for a weight by creating its request file (folder\file);
    /// WaitingOnScale is true while that file exists.
    /// </summary>
    public class KeystrokeScaleOut
    {
        private readonly string _pathAndFileName;

        public string Name { get; set; }
        public string DataSourceFileName { get; set; }

        public bool WaitingOnScale
        {
            get { return File.Exists(_pathAndFileName); }
        }

        public KeystrokeScaleOut(string folder, string fileName)
        {
            _pathAndFileName = Path.Combine(folder ?? "", fileName ?? "");
        }
    }
}
