/*
 * Implements IUserPrompter with the Windows Forms message box. Each prompt maps to one
 * MessageBox.Show call with matching buttons and a question icon, and returns the button the user
 * picked. Default gives one shared instance built on first use.
 */
using System.Windows.Forms;

namespace System.Windows.Form
{
    public class MessageBoxPrompter : IUserPrompter
    {
        private static MessageBoxPrompter _prompter;
        public static MessageBoxPrompter Default
        {
            get { return _prompter ?? (_prompter = new MessageBoxPrompter()); }
        }

        #region IUserPrompter Members

        public DialogResult ShowAbortRetryIgnorePrompt(string message, string caption)
        {
            // Button2 of Abort, Retry, Ignore makes Retry the preselected choice.
            return MessageBox.Show(message, caption, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        public DialogResult ShowOkCancelPrompt(string message, string caption)
        {
            // Button1 preselects OK, so confirming without moving focus accepts the prompt.
            return MessageBox.Show(message, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        public void ShowOkPrompt(string message, string caption)
        {
            // Uses the two-argument overload, which gives the default OK button and no icon; there
            // is nothing to return.
            MessageBox.Show(message, caption);
        }

        public DialogResult ShowRetryCancelPrompt(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        public DialogResult ShowYesNoCancelPrompt(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        public DialogResult ShowYesNoPrompt(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        #endregion IUserPrompter Members
    }
}
