/*
 * Screen resolution choice; Qvga is 0 and Vga is 1.
 */
namespace System.Windows.Forms
{
    public enum Resolution
    {
        Qvga,

        Vga
    }
}
