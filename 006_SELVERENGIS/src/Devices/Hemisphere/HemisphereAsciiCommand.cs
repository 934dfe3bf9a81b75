/*
 * A Hemisphere command answered in ASCII. A reply line is the prompt "$>", the command id, then
 * comma separated fields and a line end; OnFieldParsed sees each field with its index from 0. A
 * set command has a FixedResponse (the bare "$>" line), which is then the whole expected reply.
 * A prompt followed by another id gives FailedCommandId: the line belongs to another command.
 * Bytes are taken one for one as chars (binary packets pass through unchanged), and every byte
 * the parser does not keep is handed on in args.UnhandledData, in order.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using SELVEREN.Common.Logging;
    using SELVEREN.GIS.Devices.Commands;

    /// <summary>
    /// Parse state persists between TryParse calls, so a reply split across several chunks resumes
    /// in the middle of its prompt, id or field where the previous chunk stopped.
    /// </summary>
    public abstract class HemisphereAsciiCommand : ReceiverCommand
    {
        /// <summary>
        /// None waits for a '$', Prompt expects the '&gt;' after it, CommandId matches the id (or
        /// FixedResponse), Fields collects comma separated values, and SkipLine drops everything up
        /// to and including the next '\n'.
        /// </summary>
        public enum ParseState
        {
            None,
            Prompt,
            CommandId,
            Fields,
            SkipLine,
            Indeterminant
        }

        /// <summary>
        /// Cleared only when a '$' opens a new line or the line is handed back as unhandled, so
        /// after Complete it still holds the whole reply line.
        /// </summary>
        private readonly List<char> _responseData = new List<char>();
        private readonly StringBuilder _field = new StringBuilder();
        private ReceiverReplyArgs _currentArgs;
        /// <summary>
        /// Index of the next expected character in CommandId or FixedResponse; with FixedResponse
        /// it starts at 2 because "$&gt;" was already consumed by the None and Prompt states.
        /// </summary>
        private int _matchIndex;
        private int _fieldIndex;
        /// <summary>
        /// True while a field is open after a comma, so a line end right after the id, or the '\n'
        /// after a '\r', does not report an extra empty field; for ",A,\r\n" the fields are "A" and
        /// "" and then the line completes.
        /// </summary>
        private bool _fieldPending;

        protected HemisphereAsciiCommand(string commandId, string commandText)
            : base(commandId, commandText)
        {
        }

        /// <summary>
        /// Its first two characters are never compared: matching resumes at index 2, after the '$'
        /// and '&gt;' checked by the None and Prompt states.
        /// </summary>
        public string FixedResponse { get; set; }

        protected ParseState State { get; set; }

        /// <summary>
        /// The characters of the reply being parsed, from its "$".
        /// </summary>
        protected List<char> ResponseData { get { return _responseData; } }

        /// <summary>
        /// Only the wire text changes; CommandId, and with it equality and reply matching, stays
        /// the same.
        /// </summary>
        protected void UpdateCommand(string newText)
        {
            CommandText = newText;
        }

        /// <summary>
        /// After Complete the string is the raw line from '$' through its line end, separators
        /// included.
        /// </summary>
        protected string GetResponseString()
        {
            return new string(_responseData.ToArray());
        }

        protected void ResetFieldIndex()
        {
            _fieldIndex = 0;
            _field.Length = 0;
            _fieldPending = false;
        }

        /// <summary>
        /// The age of the data being parsed.
        /// </summary>
        protected TimeSpan GetCurrentElapsed()
        {
            // Reading the field once keeps the null check and the Elapsed read on the same object.
            var args = _currentArgs;
            return args == null ? TimeSpan.Zero : args.Elapsed;
        }

        public override ParseResult TryParse(ReceiverReplyArgs args)
        {
            _currentArgs = args;
            var binary = args.BinaryData;
            // AsciiData is read only when BinaryData is null; a null AsciiData gives length 0 and
            // so Unhandled.
            var ascii = binary == null ? args.AsciiData ?? String.Empty : null;
            var length = binary != null ? binary.Length : ascii.Length;
            var handled = false;
            for (var i = 0; i < length; i++)
            {
                // A byte cast to char and back to byte is unchanged, so values above 127 are
                // handed on intact.
                var ch = binary != null ? (char)binary[i] : ascii[i];
                var result = ProcessChar(ch, args);
                switch (result)
                {
                    case ParseResult.Handled:
                    case ParseResult.PartiallyHandled:
                        handled = true;
                        break;
                    case ParseResult.Unhandled:
                        // Characters that are not part of any reply line go straight through,
                        // keeping their order relative to kept data.
                        args.UnhandledData.Add((byte)ch);
                        break;
                    case ParseResult.UnhandledWithRemainder:
                    case ParseResult.FailedCommandId:
                        // The characters kept for this line were not a reply to this command.
                        foreach (var kept in _responseData)
                            args.UnhandledData.Add((byte)kept);
                        // Cleared so the same characters are not handed on a second time.
                        _responseData.Clear();
                        args.UnhandledData.Add((byte)ch);
                        break;
                    case ParseResult.Complete:
                    case ParseResult.CompleteWithRemainder:
                    case ParseResult.Failed:
                        var j = i + 1;
                        // The rest of a rejected reply line is dropped with it.
                        while (result == ParseResult.Failed && j < length && State == ParseState.SkipLine)
                            ProcessChar(binary != null ? (char)binary[j++] : ascii[j++], args);
                        // The rest of the chunk is copied from the source unchanged, not from
                        // parsed characters.
                        for (; j < length; j++)
                            args.UnhandledData.Add(binary != null ? binary[j] : (byte)ascii[j]);
                        if (result == ParseResult.Failed)
                            return ParseResult.Failed;
                        // CompleteWithRemainder whenever UnhandledData holds any byte, including
                        // bytes that came before the reply.
                        return args.UnhandledData.Count > 0 ? ParseResult.CompleteWithRemainder : ParseResult.Complete;
                }
            }
            if (!handled)
                return ParseResult.Unhandled;
            // Handled means the chunk ended on a line boundary; PartiallyHandled means a reply
            // line is still open and the next chunk continues it.
            return State == ParseState.None ? ParseResult.Handled : ParseResult.PartiallyHandled;
        }

        protected virtual ParseResult ProcessChar(char ch, ReceiverReplyArgs args)
        {
            switch (State)
            {
                case ParseState.None:
                    if (ch != '$')
                        return ParseResult.Unhandled;
                    _responseData.Clear();
                    _responseData.Add(ch);
                    _matchIndex = 1;
                    State = ParseState.Prompt;
                    return ParseResult.Handled;

                case ParseState.Prompt:
                    if (ch != '>')
                    {
                        // A '$' without '>' is another sentence, e.g. NMEA: the rest of its line
                        // is skipped as unhandled, and TryParse hands back the kept '$' and this
                        // character; a '\n' has already ended that line.
                        State = ch == '\n' ? ParseState.None : ParseState.SkipLine;
                        return ParseResult.UnhandledWithRemainder;
                    }
                    _responseData.Add(ch);
                    _matchIndex = 0;
                    ResetFieldIndex();
                    State = ParseState.CommandId;
                    if (!String.IsNullOrEmpty(FixedResponse))
                        _matchIndex = 2;
                    return ParseResult.Handled;

                case ParseState.CommandId:
                    return MatchCommandId(ch, args);

                case ParseState.Fields:
                    _responseData.Add(ch);
                    if (ch == ',' || ch == '\r' || ch == '\n')
                    {
                        if (_fieldPending)
                        {
                            _fieldPending = ch == ',';
                            var field = _field.ToString();
                            _field.Length = 0;
                            // A field rejected by the subclass fails the command; the rest of the
                            // line is then skipped, unless this character already ended it.
                            if (!OnFieldParsed(field, _fieldIndex++, args.Logger))
                            {
                                State = ch == '\n' ? ParseState.None : ParseState.SkipLine;
                                return ParseResult.Failed;
                            }
                        }
                        // Only '\n' completes a reply; '\r' merely closes the open field.
                        if (ch == '\n')
                        {
                            State = ParseState.None;
                            return ParseResult.Complete;
                        }
                        return ParseResult.Handled;
                    }
                    _field.Append(ch);
                    return ParseResult.Handled;

                case ParseState.SkipLine:
                    if (ch == '\n')
                        State = ParseState.None;
                    return ParseResult.Unhandled;

                default:
                    return ParseResult.Unhandled;
            }
        }

        private ParseResult MatchCommandId(char ch, ReceiverReplyArgs args)
        {
            var fixedResponse = FixedResponse;
            if (!String.IsNullOrEmpty(fixedResponse))
            {
                // For "$>\r\n", '\r' matches index 2 and '\n' index 3, reaching the length and
                // completing; a line such as "$>JBAUD..." fails on 'J'.
                if (_matchIndex < fixedResponse.Length && ch == fixedResponse[_matchIndex])
                {
                    _responseData.Add(ch);
                    if (++_matchIndex < fixedResponse.Length)
                        return ParseResult.Handled;
                    State = ParseState.None;
                    return ParseResult.Complete;
                }
                return MismatchedId(ch);
            }

            // The id is compared character by character, so an id containing a comma, such as
            // "JNMEA,GGAALLGNSS", matches that comma literally before field splitting begins.
            if (_matchIndex < CommandId.Length)
            {
                if (ch != CommandId[_matchIndex])
                    return MismatchedId(ch);
                _responseData.Add(ch);
                _matchIndex++;
                return ParseResult.Handled;
            }

            // The whole id matched: fields follow a comma, a line end closes a reply without fields.
            if (ch == ',')
            {
                _responseData.Add(ch);
                _fieldPending = true;
                State = ParseState.Fields;
                return ParseResult.Handled;
            }
            // Handing the line end to the Fields state with no field pending completes on '\n'
            // without calling OnFieldParsed.
            if (ch == '\r' || ch == '\n')
            {
                State = ParseState.Fields;
                return ProcessChar(ch, args);
            }
            // The full id followed by anything else, e.g. "JBAUDX", is a longer id belonging to
            // another command.
            return MismatchedId(ch);
        }

        private ParseResult MismatchedId(char ch)
        {
            // A mismatch on '\n' has already ended the line; any other character leaves the rest
            // of the line to be skipped.
            State = ch == '\n' ? ParseState.None : ParseState.SkipLine;
            return ParseResult.FailedCommandId;
        }

        /// <summary>
        /// Returning false rejects the reply and makes TryParse report Failed.
        /// </summary>
        protected abstract bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger);
    }
}
