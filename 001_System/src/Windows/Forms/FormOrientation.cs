/*
 * Screen orientation; Portrait is 0 and Landscape is 1 by declaration order.
 */
namespace System.Windows.Forms
{
    public enum FormOrientation
    {
        Portrait,
        Landscape
    }
}
