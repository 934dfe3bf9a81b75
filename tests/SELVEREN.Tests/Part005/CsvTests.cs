/*
 * Round-trips CSV through the exporter and the importer. Import wraps text in a UTF-8 reader with
 * a comma delimiter, and an extraction carries the parsed payload plus any parse errors, each with
 * the line numbers it covers. The cases cover quoting, progress events, fields that span lines, an
 * unclosed quote and blank input.
 */
extern alias lib;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using lib::SELVEREN.Common.Csv;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // Job 1: write and read CSV.
    public class CsvTests
    {
        private static CsvExtraction Import(string text) =>
            new CsvImporter(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))), ",").ExtractCsvPayload();

        [Fact]
        public void WrittenRowsReadBack()
        {
            var payload = new CsvPayload(new[] { "Name", "Note" });
            payload.AddData(new[] { "Point, 1", "say \"hi\"" });
            payload.AddData(new[] { "Point 2", "" });
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            var progress = new List<double>();
            var exporter = new CsvExporter(writer, ",");
            exporter.ProgressChanged += (s, e) => progress.Add(e.ProgressPercent);

            exporter.ExportCsvPayload(payload);

            string text = Encoding.UTF8.GetString(stream.ToArray());
            // A field containing the delimiter or quotes is quoted, with inner quotes doubled, and
            // an empty field is written as a pair of quotes. Line ends are swapped for the
            // writer's NewLine so the expectation holds on any platform. Nothing here flushes the
            // writer, so the exporter must do so before it returns.
            Assert.Equal("Name,Note\r\n\"Point, 1\",\"say \"\"hi\"\"\"\r\nPoint 2,\"\"\r\n".Replace("\r\n", writer.NewLine), text.TrimStart('\uFEFF'));
            // Progress is reported per data row, so two rows give 50 and then 100.
            Assert.Equal(new[] { 50d, 100d }, progress);

            var extraction = Import(text.TrimStart('\uFEFF'));
            Assert.Empty(extraction.ParseErrors);
            Assert.Equal(new[] { "Name", "Note" }, extraction.CsvPayload.Header);
            Assert.Equal(new[] { "Point, 1", "say \"hi\"" }, extraction.CsvPayload.Data.First());
        }

        [Fact]
        public void MultiLineFieldJoinsAndLaterRowsStandAlone()
        {
            // The quoted field spans the second and third lines, and the importer joins them with
            // the platform line ending. The rows after it must still parse on their own.
            var extraction = Import("A,B,C\n1,\"two\nlines\",3\n4,5,6\n7,8,9\n");

            Assert.Empty(extraction.ParseErrors);
            var rows = extraction.CsvPayload.Data.ToList();
            Assert.Equal(3, rows.Count);
            Assert.Equal("two\r\nlines".Replace("\r\n", System.Environment.NewLine), rows[0][1]);
            Assert.Equal(new[] { "7", "8", "9" }, rows[2]);
        }

        [Fact]
        public void LineBreakInTheLastColumnReadsBack()
        {
            var note = "line one" + System.Environment.NewLine + "line two";
            var payload = new CsvPayload(new[] { "Name", "Note" });
            payload.AddData(new[] { "Hut", note });
            payload.AddData(new[] { "Peak", "" });
            var stream = new MemoryStream();
            new CsvExporter(new StreamWriter(stream), ",").ExportCsvPayload(payload);

            var extraction = Import(Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));

            Assert.Empty(extraction.ParseErrors);
            // A line break in the last column must not be taken as the end of the row.
            Assert.Equal(new[] { note, "" }, extraction.CsvPayload.Data.Select(r => r[1]));
        }

        [Fact]
        public void UnclosedFieldIsAParseErrorAndEmptyInputIsNull()
        {
            var extraction = Import("A,B\n1,\"open\n2,3\n");

            var error = Assert.Single(extraction.ParseErrors);
            Assert.Equal(new[] { 2 }, error.LineNumbers);
            Assert.Equal(new[] { "2", "3" }, Assert.Single(extraction.CsvPayload.Data));
            // Input made only of blank lines yields null rather than an empty extraction.
            Assert.Null(Import("\n\n"));
        }
    }
}
