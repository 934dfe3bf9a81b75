/*
 * Builds the receiver command that either sets or queries how many decimals are used for latitude
 * and longitude, and reads the decimals back from a reply field. The set form puts the value in
 * its text and expects a fixed reply. The query form has no value and no fixed reply. The command
 * text is rebuilt whenever Decimals changes, but not on a query.
 */
using System;
using SELVEREN.Common;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    /// <summary>
    /// Selects the decimals used in the decimal-degree values of latitude and longitude in GGA messages.
    /// </summary>
    public class NmeaPrecisionCommand : HemisphereAsciiCommand
    {
        private int _decimals;
        private readonly bool _isQuery;
		   
        /// <summary>
        /// The base class gets the text first, and setting Decimals then rebuilds the same text;
        /// for example, 6 gives "$JNMEA,PRECISION,6\r\n".
        /// </summary>
        public NmeaPrecisionCommand(int decimals)
            : base("JNMEA,PRECISION", string.Format("$JNMEA,PRECISION,{0}\r\n", decimals))
        {
            Decimals = decimals;
            FixedResponse = "$>\r\n";
        }

        /// <summary>
        /// Creates the command with 8 decimals.
        /// </summary>
        public NmeaPrecisionCommand()
            :this(8)
        {
            
        }

        /// <summary>
        /// Creates the command for a query
        /// </summary>
        public NmeaPrecisionCommand(bool query)
            :this()
        {
            // This runs after the chain through this(8). _isQuery is still false while Decimals is
            // set there, so the set text for 8 decimals is built first and then replaced by the
            // query text.
            _isQuery = query;
            if (query)
            {
                UpdateCommand("$JNMEA,PRECISION\r\n");
                FixedResponse = null;
            }
        }

        public int Decimals
        {
            get { return _decimals; }
            set
            {
                _decimals = value;
                if (!IsQuery)
                {
                    UpdateCommand(string.Format("$JNMEA,PRECISION,{0}\r\n", _decimals));
                }
            }
        }


        public bool IsQuery
        {
            get { return _isQuery; }
        }

        /// <summary>
        /// Non-integer field data returns false and leaves Decimals as it was. On a query the
        /// parsed value is stored, but the query text stays the same.
        /// </summary>
        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            int decimals;
            if (SafeParse.TryParseInt32(fieldData, out decimals))
            {
                Decimals = decimals;
                return true;
            }
            return false;
        }
    }
}
