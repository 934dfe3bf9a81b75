/*
 * Prompts the user with a message and caption, using the button set each method names. Every
 * method except ShowOkPrompt returns a DialogResult for the caller to branch on.
 */
namespace System.Windows.Forms
{
    public interface IUserPrompter
    {
        DialogResult ShowAbortRetryIgnorePrompt(string message, string caption);

        DialogResult ShowOkCancelPrompt(string message, string caption);

        void ShowOkPrompt(string message, string caption);

        DialogResult ShowRetryCancelPrompt(string message, string caption);

        DialogResult ShowYesNoCancelPrompt(string message, string caption);

        DialogResult ShowYesNoPrompt(string message, string caption);
    }
}
