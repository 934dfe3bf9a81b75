/*
 * Gathers factory properties for Hemisphere receiver commands in one static class. Each getter
 * builds a new command object every time it is read, so two reads never share state, and changing
 * one returned command does not affect any other.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public static class HemisphereCommands
	{
		/// <summary>
		/// Because each read returns a new instance, keep the returned object if the same command
		/// is needed again later.
		/// </summary>
		public static ReceiverInfoCommand ReceiverInfo
		{
			get { return new ReceiverInfoCommand(); }
		}

		public static GgaCommand GgaCommand
		{
			get { return new GgaCommand(); }
		}

		public static GllCommand GllCommand
		{
			get { return new GllCommand(); }
		}

		public static GsaCommand GsaCommand
		{
			get { return new GsaCommand(); }
		}

		public static GsvCommand GsvCommand
		{
			get { return new GsvCommand(); }
		}

		public static RmcCommand RmcCommand
		{
			get { return new RmcCommand(); }
		}

		public static VtgCommand VtgCommand
		{
			get { return new VtgCommand(); }
		}

		public static ZdaCommand ZdaCommand
		{
			get { return new ZdaCommand(); }
		}

		public static GnsCommand GnsCommand
		{
			get { return new GnsCommand(); }
		}

		public static GbsCommand GbsCommand
		{
			get { return new GbsCommand(); }
		}

		public static LogAlmanacDataCommand LogAlmanacDataCommand { get { return new LogAlmanacDataCommand(); } }
		public static JshowCommand Jshow { get { return new JshowCommand(); } }
		public static JBaudCommand JBaud { get { return new JBaudCommand(); } }
		public static JMaskCommand JMask { get { return new JMaskCommand(); } }

		public static JtCommand JtCommand
		{
			get { return new JtCommand(); }
		}

		public static JSaveCommand JSave { get { return new JSaveCommand(); } }
		public static JResetCommand JReset { get { return new JResetCommand(); } }
		public static JWaasPrnCommand JWaasPrn { get { return new JWaasPrnCommand(); } }

		public static HemisphereSubscriptionCommand JkCommand
		{
			get { return new HemisphereSubscriptionCommand(); }
		}

		/// <summary>
		/// The query form carries no decimals value; NmeaPrecision below builds the set form with
		/// the default of 8 decimals.
		/// </summary>
		public static NmeaPrecisionCommand NmeaPrecisionQuery
		{
			get { return new NmeaPrecisionCommand(true); }
		}

		public static NmeaPrecisionCommand NmeaPrecision
		{
			get { return new NmeaPrecisionCommand(); }
		}


	}
}
