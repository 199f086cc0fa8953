using System.Runtime.InteropServices;

namespace RalteVia
{
    /// <summary>
    /// The user32 LASTINPUTINFO structure for GetLastInputInfo: cbSize must hold the size of the
    /// structure, dwTime receives the tick count of the last input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }
}
