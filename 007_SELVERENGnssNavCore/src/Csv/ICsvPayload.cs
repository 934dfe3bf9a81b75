/*
 * Contracts for CSV payloads: importing with a list of errors, exporting, and supplying rows
 * through an out parameter.
 */
using System.Collections.Generic;
namespace SELVEREN.GnssNav.Core.Csv
{
    public delegate bool LazyCsvProvider(out IList<string> data);

    public interface IPayloadImportable
    {
        IList<CsvPayloadImportError> ImportCsvPayload(CsvPayload csvPayload);
    }

    public interface IPayloadable
    {
        CsvPayload GetCsvPayload();
    }

}
