/*
 * Finds the entry assembly by asking GetModuleFileName for the path of the running executable,
 * which a null module handle selects, and then loading that file. The result is cached in a static
 * field, so only the first call goes to the native side.
 */
using System.Text;
using SELVEREN.CFX;

namespace System.Reflection
{
    /// <summary>
    ///     Assembly helper class for the mobile platform.
    /// </summary>
    public class MobileAssembly
    {
        private const int ModuleNameSize = 256;
        private static Assembly _entryAssembly;

        /// <summary>
        ///     Returns the assembly that's considered the entry point of the application.
        /// </summary>
        public static Assembly GetEntryAssembly()
        {
            if (_entryAssembly == null)
            {
                var moduleFileName = new StringBuilder(ModuleNameSize);
                NativeMethods.GetModuleFileName(IntPtr.Zero, moduleFileName, moduleFileName.Capacity);

                _entryAssembly = Assembly.LoadFrom(moduleFileName.ToString());
            }

            return _entryAssembly;
        }
    }
}
