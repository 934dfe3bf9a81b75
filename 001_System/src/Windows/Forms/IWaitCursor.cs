/*
 * Wait cursor with explicit Show and Hide; it is disposable, so it can sit in a using block.
 */
namespace System.Windows.Forms
{
    public interface IWaitCursor : System.IDisposable
    {
        void Hide();

        void Show();
    }
}
