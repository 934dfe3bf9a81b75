/*
 * Parses the multi-line reply to the Hemisphere JSHOW query into lists of JshowResponse records
 * grouped by JshowType. OnFieldParsed takes the first field of each line as the type and gathers
 * the rest into a pending record, which is stored when the next line starts or when the reply
 * ends. ProcessChar turns each complete line into Handled so parsing continues, and it keeps the
 * earliest device time. On the first line whose id is not JSHOW it stores the pending record and
 * flags the command, which TryParse then reports as CompleteWithRemainder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class JshowResponse
    {
        readonly List<string> _data;
        readonly JshowCommand.JshowType _type;

        public JshowResponse(JshowCommand.JshowType type)
        {
            _type = type;
            _data = new List<string>();
        }

        public JshowCommand.JshowType Type
        {
            get { return _type; }
        }

        public IList<string> Data
        {
            get { return _data; }
        }

        public int GetInt(int index)
        {
            // Uses Convert.ToInt32 with the current culture, unlike GetDouble, which uses the
            // invariant one; a bad index throws ArgumentOutOfRangeException.
            return Convert.ToInt32(Data[index]);
        }

        public double GetDouble(int index)
        {
            return Convert.ToDouble(Data[index], CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            // Type Baud with fields 9600 and A gives "Baud-9600, A", because the trailing comma
            // and space are trimmed.
            string data = string.Empty;
            foreach (string s in Data)
            {
                data += s + ", ";
            }
            return string.Format("{0}-{1}", Type, data.Trim().TrimEnd(','));
        }
    }

    public class JshowCommand : HemisphereAsciiCommand
    {
        public const string ID = "JSHOW";

        public enum JshowType
        {
            Unknown = 0,
            Baud,
            Asc,
            Diff,
            Alt,
            Limit,
            Mask,
            Pos,
            Air,
            Smooth,
            Freq,
            Age,
            Conf,
            Bin,
            Gp,
            ThisPort,
            Modes,
        }

        readonly Dictionary<string, JshowType> _mappings = new Dictionary<string, JshowType>();

        /// <summary>
        /// The query text sends JSHOW followed by JK.
        /// </summary>
        public JshowCommand() :
            base(ID, "$" + ID + "\r\n$JK\r\n")
        {
            foreach (JshowType type in EnumExtensions.GetValues<JshowType>(JshowType.Age))
            {
                // Keys are upper-case enum names, so the field BAUD maps to JshowType.Baud.
                _mappings.Add(type.ToString().ToUpper(CultureInfo.InvariantCulture), type);
            }
            Timeout = TimeSpan.FromSeconds(2);
        }

        protected JshowType CurrentType { get; private set; }
        protected JshowResponse CurrentData { get; private set; }
        private Dictionary<JshowType, List<JshowResponse>> InternalResponseData { get; set; }

        public Dictionary<JshowType, List<JshowResponse>> Response
        {
            get { return InternalResponseData; }
        }

        public DateTime? ReceiveTime { get; private set; }

        public bool Expired { get; set; }

        protected internal static BaudRate GetBaudRate(Dictionary<JshowType, List<JshowResponse>> response, string thisPort)
        {
            if (response.ContainsKey(JshowType.Baud))
            {
                List<JshowResponse> baudData = response[JshowType.Baud];
                // Takes the first Baud entry that has one field, or two fields whose second equals
                // thisPort; for example, entries 9600,A and 19200,B with port B give 19200. With
                // no match, FirstOrDefault yields the enum's zero value.
                return baudData.Where(baudConfig => baudConfig.Data.Count == 1 || (baudConfig.Data.Count == 2 && baudConfig.Data[1] == thisPort)).
                    Select(baudConfig => (BaudRate)baudConfig.GetInt(0)).
                    FirstOrDefault();
            }
            return BaudRate.Unspecified;
        }

        public override void Send(IGnssReceiver receiver)
        {
            // Throws InvalidCastException for any other receiver type; the JK handler is
            // registered before the text is written.
            HemisphereReceiver hemisphere = (HemisphereReceiver)receiver;
            hemisphere.SetupCommandHandler(HemisphereCommands.JkCommand);
            base.Send(receiver);
        }

        protected override Commands.ParseResult ProcessChar(char ch, Commands.ReceiverReplyArgs args)
        {
            Commands.ParseResult result = base.ProcessChar(ch, args);
            if (result == Commands.ParseResult.Complete || result == Commands.ParseResult.CompleteWithRemainder)
            {
                // Device time is now minus the reply's age; only the earliest value across lines
                // is kept.
                var currentTime = DateTime.Now;
                DateTime deviceTime = currentTime.Subtract(GetCurrentElapsed());
                if (!ReceiveTime.HasValue || deviceTime < ReceiveTime.GetValueOrDefault())
                {
                    ReceiveTime = deviceTime;
                }

                _hasHandledData = true;
                // Reporting Handled instead of Complete keeps the command reading further JSHOW
                // lines; the state, buffered text and field index are reset for the next one.
                result = Commands.ParseResult.Handled;
                State = ParseState.None;
                args.Logger.DebugFormatted("Handled JSHOW data {0}", GetResponseString().Trim());

                ResponseData.Clear();
                ResetFieldIndex();
            }
            else if (result == Commands.ParseResult.FailedCommandId && _hasHandledData)
            {
                // A non-JSHOW id after at least one handled line ends the reply: the pending
                // record is stored and TryParse will report completion.
                var currentTime = DateTime.Now;
                DateTime deviceTime = currentTime.Subtract(GetCurrentElapsed());
                if (deviceTime < ReceiveTime.GetValueOrDefault())
                {
                    ReceiveTime = deviceTime;
                }

                _completeCommand = true;
                if (CurrentData != null && CurrentData.Data.Count > 0)
                {
                    args.Logger.DebugFormatted("Handled JSHOW data {0}", GetResponseString().Trim());
                    AddResponseData();
                }
            }
            return result;
        }

        public override Commands.ParseResult TryParse(Commands.ReceiverReplyArgs args)
        {
            Commands.ParseResult result = base.TryParse(args);
            if (_completeCommand)
            {
                result = Commands.ParseResult.CompleteWithRemainder;
            }
            return result;
        }

        private bool _completeCommand;
        private bool _hasHandledData;

        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            switch (fieldIndex)
            {
                case 0:
                    if (_mappings.ContainsKey(fieldData))
                    {
                        CurrentType = _mappings[fieldData];
                        return true;
                    }
                    logger.WarnFormatted("Unsupported JSHOW type {0}", fieldData);
                    return false;
                default:
                    // Created lazily, so Response is null until a line with a data field is
                    // parsed.
                    if (InternalResponseData == null)
                    {
                        InternalResponseData = new Dictionary<JshowType, List<JshowResponse>>();
                    }
                    // Field 1 starts a new line, so the previous line's record is stored first;
                    // the last line's record waits for the next line or the end of the reply.
                    if (fieldIndex == 1 && CurrentData != null)
                    {
                        AddResponseData();
                    }
                    if (CurrentData == null)
                    {
                        CurrentData = new JshowResponse(CurrentType);
                    }
                    CurrentData.Data.Add(fieldData);
                    // Data is still added under Unknown, but false is returned for it.
                    switch (CurrentType)
                    {
                        case JshowType.Unknown:
                            return false;
                    }
                    return true;
            }
        }

        /// <summary>
        /// Appends CurrentData to its type's list, creating the list on first use, then clears
        /// CurrentData; it needs InternalResponseData and CurrentData to be non-null.
        /// </summary>
        private void AddResponseData()
        {
            if (InternalResponseData.ContainsKey(CurrentData.Type))
            {
                InternalResponseData[CurrentData.Type].Add(CurrentData);
            }
            else
            {
                InternalResponseData.Add(CurrentData.Type, new List<JshowResponse>() { CurrentData });
            }
            CurrentData = null;
        }
    }
}
