/*
 * Public module type that only code in this assembly can construct, from a native module entry.
 */
namespace System.Diagnostics
{
    public class MobileModule
    {
        internal MobileModule(SELVEREN.CFX.MODULEENTRY32 moduleInfo) 
        {
        }
    }
}
