using System;
using System.Text;

namespace RalteVia
{
    /// <summary>
    /// The text form of .qtt, .qtp and .qtpds files: the XML as Base64 of its UTF-8 bytes, on one
    /// line. Decrypt reads only what Encrypt wrote; files from the separate editor use a cipher
    /// that is not part of this code.
    /// </summary>
    public static class QTPFileOps
    {
        public static string Encrypt(string xml)
        {
            if (xml == null)
                return "";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
        }

        /// <summary>
        /// Takes the whole file text; surrounding white space such as the final line break is
        /// ignored. Throws FormatException on text that is not Base64.
        /// </summary>
        public static string Decrypt(string fileText)
        {
            return new UTF8Encoding(false).GetString(Convert.FromBase64String(fileText.Trim()));
        }
    }
}
