/*
 * A Form that captures the dispatcher current on the thread that constructs it. It also reports
 * the screen orientation and a resolution class derived from the form's auto-scale dimensions.
 */
using System.Drawing;
using Microsoft.WindowsCE.Forms;
namespace System.Windows.Forms
{
    public class SmartForm : Form
    {
        public SmartForm()
        {
            Dispatcher = Threading.Dispatcher.Current;
        }

        public Threading.Dispatcher Dispatcher { get; private set; }

        public FormOrientation FormOrientation
        {
            get { return SystemSettings.ScreenOrientation.ToOrientation(); }
        }

        public Resolution Resolution
        {
            get
            {
                SizeF currentAutoScaleDimensions = CurrentAutoScaleDimensions;
                // The epsilon test amounts to exact equality: only 192 by 192 counts as VGA, and
                // any other dimensions give QVGA.
                if (Math.Abs(currentAutoScaleDimensions.Width - 192) < Single.Epsilon
                    && Math.Abs(CurrentAutoScaleDimensions.Height - 192) < Single.Epsilon)
                {
                    return Resolution.Vga;
                }
                return Resolution.Qvga;
            }
        }
    }
}
