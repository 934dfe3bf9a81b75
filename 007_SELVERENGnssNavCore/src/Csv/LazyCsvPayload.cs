/*
 * A CsvPayload whose rows come from a LazyCsvProvider callback, which is called once per row
 * during enumeration until it returns false.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.GnssNav.Core.Csv
{
	public class LazyCsvPayload : CsvPayload
	{
		readonly LazyCsvProvider _provider;

		public LazyCsvPayload (IList<string> header, LazyCsvProvider provider) : base(header)
		{
			if (provider == null) throw new ArgumentNullException ("provider");
			_provider = provider;
		}

		public override IEnumerator<IList<string>> GetEnumerator()
		{
			IList<string> data;

			while (_provider (out data))
			{
				yield return data;
			}
		}
	}
}
