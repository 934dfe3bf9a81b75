/*
 * Recognises the receiver's multi-line reply to the save command one character at a time, and runs
 * its own state machine once the base command parser stops matching. Each state compares the
 * incoming character with the expected reply at a shared cursor. The acknowledgement line moves
 * the state to PreSave, a trailing " Save" moves it to Saving, and a line ending that completes
 * "Save Complete" finishes the command. A timeout resets the machine unless saving is under way,
 * so a retried command starts again from the first character.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;
    using System.Linq;

    using SELVEREN.Common.Logging;
    using SELVEREN.GIS.Devices.Commands;

    public class JSaveCommand : HemisphereAsciiCommand
    {
        private enum JSaveState
        {
            None,
            Acknowledgement,
            PreSave,
            Saving,
            Complete
        }

        /// <summary>
        /// The cursor _currentChIndex walks through this text, and every state checks the incoming
        /// character against the one at the cursor.
        /// </summary>
        private readonly char[] _expectedResponse = " Saving Configuration. Please Wait...\r\n$> Save Complete\r\n".ToCharArray();
        /// <summary>
        /// Index 41 is the space just before "Save Complete", right after the "$&gt;" prompt, so a
        /// recovery skips the prompt and waits for " Save" again.
        /// </summary>
        private const int PreSaveStartIndex = 41;  // when Save failed, return to this state.
        private int _currentChIndex;
        private JSaveState _saveState;

        public JSaveCommand()
            : base("JSAVE", "$JSAVE\r\n")
        {
            _currentChIndex = 0;

            Timeout = TimeSpan.FromSeconds(6);

            _saveState = JSaveState.None;
        }

        /// <summary>
        /// Lets derived commands such as the reset command reuse this reply parser with their own
        /// id and text; the cursor keeps its default of zero.
        /// </summary>
        internal JSaveCommand(string commandId, string command)
            : base(commandId, command)
        {
            Timeout = TimeSpan.FromSeconds(6);
            _saveState = JSaveState.None;
        }

        protected override ParseResult ProcessChar(char ch, ReceiverReplyArgs args)
        {
            var result = ParseResult.Unhandled;

            //// only use the command state for None, all other states replace the Command Parser verification and use our own states
            //// internally to do verification and return a Complete at the end.
            switch (_saveState)
            {
                case JSaveState.None:
                    result = base.ProcessChar(ch, args);
                    // Takes over only when the base parser reports FailedCommandId and the
                    // character matches the expected text at the cursor, which is zero in this
                    // state, so the leading space; otherwise the base result passes through
                    // unchanged.
                    if (result == ParseResult.FailedCommandId && ch == _expectedResponse[_currentChIndex])
                    {
                        _saveState = JSaveState.Acknowledgement;
                        ResponseData.Add(ch);
                        _currentChIndex++;
                        State = ParseState.Indeterminant;
                        result = ParseResult.Handled;
                        args.Logger.Debug("JSave state transition from None to Acknowledgement");
                    }
                    break;
                case JSaveState.Acknowledgement:
                    if (ch == _expectedResponse[_currentChIndex])
                    {
                        _currentChIndex++;
                        ResponseData.Add(ch);
                        State = ParseState.Indeterminant;
                        result = ParseResult.Handled;
                        // The acknowledgement is judged only at its line end. The stored text is
                        // checked for the wait message and then cleared, so later searches see
                        // only what follows it.
                        if (ch == '\n')
                        {
                            var responseString = GetResponseString();
                            if (responseString.Contains("Saving Configuration. Please Wait..."))
                            {
                                ResponseData.Clear();
                                _saveState = JSaveState.PreSave;
                                args.Logger.Debug("JSave state transition from Acknowledgement to PreSave");
                            }
                        }
                    }
                    else
                    {
                        // Any mismatch before the acknowledgement line is complete drops the whole
                        // match: cursor, parse state and save state go back to their start, and
                        // the result is UnhandledWithRemainder.
                        _currentChIndex = 0;
                        State = ParseState.None;
                        _saveState = JSaveState.None;
                        result = ParseResult.UnhandledWithRemainder;
                    }
                    break;
                case JSaveState.PreSave:
                    if (ch == _expectedResponse[_currentChIndex])
                    {
                        _currentChIndex++;
                        ResponseData.Add(ch);
                        result = ParseResult.Handled;
                        // 'e' is the last letter of " Save", so the search runs only when it could
                        // just have completed; ResponseData was cleared at the acknowledgement, so
                        // the 'e' in "Please" cannot match.
                        if (ch == 'e') //// could be substring Save
                        {
                            var responseString = GetResponseString();
                            if (responseString.Contains(" Save"))
                            {
                                _saveState = JSaveState.Saving;
                                args.Logger.Debug("JSave state transition from PreSave to Saving");
                            }
                        }
                    }
                    else
                    {
                        // A stray character does not end the wait: the state stays PreSave, and
                        // the cursor moves to the space before "Save Complete".
                        _currentChIndex = PreSaveStartIndex;
                        result = ParseResult.UnhandledWithRemainder;
                    }
                    break;
                case JSaveState.Saving:
                    if (ch == _expectedResponse[_currentChIndex])
                    {
                        _currentChIndex++;
                        ResponseData.Add(ch);
                        // Completion is decided only at the line end, once "Save Complete" is in
                        // the stored text; matching characters before that leave the result
                        // Unhandled.
                        if (ch == '\n')
                        {
                            var responseString = GetResponseString();
                            if (responseString.Contains("Save Complete"))
                            {
                                _saveState = JSaveState.Complete;
                                result = ParseResult.Complete;
                                args.Logger.Debug("JSave state transition from Saving to Complete");
                            }
                        }
                    }
                    else
                    {
                        _currentChIndex = PreSaveStartIndex;
                        args.Logger.Warn("JSave received ' Save', but was not 'Save Complete'. going back to preSave State.");
                        _saveState = JSaveState.PreSave;
                        result = ParseResult.UnhandledWithRemainder;
                    }
                    break;
                case JSaveState.Complete:
                    result = ParseResult.Unhandled;
                    break;
            }

            return result;
        }

        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            return true; // no fields to parse.
        }

        public override TimeSpan OnTimeout(ReceiverReplyArgs unhandledData)
        {
            // In Saving the " Save" line has already been seen, so progress is kept and a late
            // "Save Complete" can still finish the command; every other state, Complete included,
            // starts over from the first character.
            if (_saveState != JSaveState.Saving)
            { //// reset the state machine to a clean slate if retry*
                _saveState = JSaveState.None;
                State = ParseState.None;
                _currentChIndex = 0;
            }

            return base.OnTimeout(unhandledData);
        }
    }
}
