using System;
using SELVEREN.Common.Logging;
using SELVEREN.GIS.Devices.Commands;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class HemisphereSubscriptionCommand : HemisphereAsciiCommand
    {
        public const string ID = "JK";

        public HemisphereSubscriptionCommand()
            : base(ID, "$" + ID + "\r\n")
        {
            Timeout = TimeSpan.FromSeconds(3);
        }

        /// <summary>
        /// Unique date code of receiver (DDMMMYYYY)
        /// </summary>
        public string DateCode { get; private set; }

        /// <summary>
        /// Unique number for subscription
        /// </summary>
        public string SubscriptionCode { get; private set; }

        /// <summary>
        /// If there is a Downgrade code, there is a license that downgrades the receiver.
        ///  If this code exists (not empty), then a downgrade exists.
        /// </summary>
        public string DowngradeCode { get; private set; }

        public SubscriptionFeatures GetFeatureSubscriptions()
        {
            if (DateCode == null || DateCode.Length < 8)
            {
                return SubscriptionFeatures.None;
            }

            // On newer receivers the date code is not in DDMMMYYYY format; its last two digits hold the feature flag value.

            var dateStr = DateCode.Substring(DateCode.Length - 2, 2);
            int code;
            if (SafeParse.TryParseInt32(dateStr, out code))
            {
                return (SubscriptionFeatures) code;
            }
            return SubscriptionFeatures.None;
        }

        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            switch (fieldIndex)
            {
                case 0:
                    DateCode = fieldData;
                    return true;
                case 1:
                    SubscriptionCode = fieldData;
                    return true;
                case 2:
                    DowngradeCode = fieldData;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the maximum update rate allowed for this subscription
        /// </summary>
        /// <returns></returns>
        public ReceiverUpdateRates GetMaxUpdateRate()
        {
            if (String.IsNullOrEmpty(DowngradeCode))
            {
                if (String.IsNullOrEmpty(DateCode))
                {
                    return ReceiverUpdateRates.One;
                }
                return EnumExt.HasFlag(GetFeatureSubscriptions(), SubscriptionFeatures.TwentyHertz)
                   ? ReceiverUpdateRates.Twenty
                   : ReceiverUpdateRates.Ten;
            }

            int code;
            if (SafeParse.TryParseInt32(DowngradeCode, out code))
            {
                if (code >= 10)
                {
                    return ReceiverUpdateRates.Ten;
                }
                if (code >= 5)
                {
                    return ReceiverUpdateRates.Five;
                }
                if (code >= 2)
                {
                    return ReceiverUpdateRates.Two;
                }
                return ReceiverUpdateRates.One;
            }
            return ReceiverUpdateRates.One; // go in other direction and enforce this value by default
        }
    }
}
