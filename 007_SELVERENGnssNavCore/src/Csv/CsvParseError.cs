/*
 * Holds one CSV parse failure, made of the affected line numbers, the raw text and a message, and
 * renders them as a single line of text.
 */
using System.Collections.Generic;
using System.Text;

namespace SELVEREN.GnssNav.Core.Csv
{
    public class CsvParseError
    {
        public CsvParseError(IList<int> lineNumbers, string data, string message)
        {
            LineNumbers = lineNumbers;
            Data = data;
            Message = message;
        }

        public string Data { get; set; }
        public IList<int> LineNumbers { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Line numbers are joined by commas with no trailing comma, so [3,4,7] gives "Line
        /// Number(s): 3,4,7  ". With a null or empty list the label is still written with nothing
        /// after it.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Line Number(s): ");
            if (LineNumbers != null && LineNumbers.Count >= 1)
            {
                for (var i = 0; i < LineNumbers.Count - 1; i++)
                {
                    sb.Append(LineNumbers[i] + ",");
                }
                sb.Append(LineNumbers[LineNumbers.Count - 1] + "  ");
            }

            sb.AppendFormat("Data: {0}  ", Data);
            sb.AppendFormat("Message: {0}  ", Message);

            return sb.ToString();
        }
    }
}
