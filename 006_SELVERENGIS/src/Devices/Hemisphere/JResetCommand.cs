/*
 * Reset command whose reply is parsed like the save reply; AsHardReset rewrites this same instance
 * to the boot form.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class JResetCommand : JSaveCommand
    {
        public JResetCommand()
            : base("JRESET", "$JRESET\r\n")
        {
        }

        public JResetCommand AsHardReset()
        {
            UpdateCommand("$JRESET,BOOT\r\n");
            return this;
        }
    }
}
