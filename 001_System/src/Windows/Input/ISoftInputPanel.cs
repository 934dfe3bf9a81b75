/*
 * Describes an on-screen input panel: Show and Hide, its visibility and its areas as Rectangle
 * values, a switchable input method, and events for visibility and input method changes.
 */
using System.Drawing;

namespace System.Windows.Input
{
    public interface ISoftInputPanel
    {
        event EventHandler SoftInputMethodChanged;
        event EventHandler SoftInputPanelVisibilityChanged;

        Rectangle Bounds { get; }
        bool ForceHideSipButton { get; set; }
        SoftInputMethod CurrentInputMethod { get; set; }
        bool IsVisible { get; }
        Rectangle VisibleWindow { get; }

        void Hide();
        void Show();
    }
}
