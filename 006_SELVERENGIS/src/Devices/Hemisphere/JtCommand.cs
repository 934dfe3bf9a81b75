/*
 * Sends the JT command and stores its fields: field zero becomes GpsEngine, and every later field
 * overwrites GpsMode, so the last one wins.
 */
using System;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
	public class JtCommand : HemisphereAsciiCommand
	{
		public JtCommand()
			: base( "JT", "$JT\r\n" )
		{
		}

		public String GpsEngine { get; set; }
		public String GpsMode { get; set; }

		protected override bool OnFieldParsed( string fieldData, int fieldIndex, ILogger logger )
		{
			if ( fieldIndex == 0 )
			{
				GpsEngine = fieldData;
			}
			else
			{
				GpsMode = fieldData;
			}

			return true;
		}
	}
}
