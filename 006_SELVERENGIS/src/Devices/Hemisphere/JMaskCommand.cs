/*
 * Keeps a stored integer and the outgoing "$JMASK,<value>\r\n" text in step: every change through
 * Value, the chaining WithValue, or a parsed reply field rebuilds the command through
 * UpdateCommand.
 */
using System;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class JMaskCommand : HemisphereAsciiCommand
    {
        private int _value;

        public JMaskCommand()
            : base("JMASK", "$JMASK,5\r\n")
        {
            // Starts at 5 so the field matches the 5 already in the default command text.
            _value = 5;
            this.FixedResponse = "$>\r\n";
        }

        public int Value
        {
            get { return this._value; }
            set
            {
                this._value = value;
                UpdateCommand("$" + this.CommandId + "," + this._value + "\r\n");
            }
        }

        public JMaskCommand WithValue(int value)
        {
            this.Value = value;

            return this;
        }

        /// <summary>
        /// Called when [field parsed].
        /// </summary>
        /// <param name="fieldData">The field data.</param>
        /// <param name="fieldIndex">Index of the field.</param>
        /// <param name="logger"></param>
        /// <returns></returns>
        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            if (fieldIndex == 0)
            {
                // Going through the Value setter also rewrites the command text from the parsed
                // number; Convert.ToInt32 throws on non-numeric field text.
                this.Value = Convert.ToInt32(fieldData);

                return true;
            }

            return false;
        }
    }
}
