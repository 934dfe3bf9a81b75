// Stand-in for Microsoft.WindowsCE.Forms.SystemSettings of the .NET Compact Framework: the screen orientation of the device, kept in memory.
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public static class SystemSettings
    {
        public static ScreenOrientation ScreenOrientation { get; set; }
    }
}
