/*
 * Gets the path of a special shell folder. It passes a folder identifier to the native
 * SHGetSpecialFolderPath, which fills a buffer of the given capacity, and returns the buffer's
 * text.
 */
using System.Text;
using SELVEREN.CFX;
namespace System
{
    public static class MobileEnvironment
    {
        //
        // Re: http://msdn.microsoft.com/en-us/library/windows/desktop/dd378457(v=vs.85).aspx
        //
        public enum SpecialMobileFolder : int
        {
            /// <summary>
            /// Each member's value is passed unchanged to the native call as the folder identifier.
            /// </summary>
            AppData             = 26,
            Desktop             = 0,
            DesktopDirectory    = 16,
            Favorites           = 6,
            Fonts               = 20,
            MyMusic             = 13,
            MyPictures          = 39,
            MyVideo             = 14,
            Personal            = 5,
            Profile             = 40,
            ProgramFiles        = 38,
            Programs            = 2,
            Recent              = 8,
            Startup             = 7,
            Windows             = 36
        }

        /// <summary>
        /// Initial capacity of the path buffer handed to the native call.
        /// </summary>
        private const Int32 MAXPATH = 255;
        public static string GetSpecialFolderPath(SpecialMobileFolder mobileFolder)
        {
            StringBuilder mobileFolderPath = new StringBuilder(MAXPATH);
            NativeMethods.SHGetSpecialFolderPath(IntPtr.Zero, mobileFolderPath, mobileFolder, true);
            return mobileFolderPath.ToString();
        }
    }
}
