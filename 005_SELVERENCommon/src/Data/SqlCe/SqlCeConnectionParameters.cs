/*
 * The connection-string settings of a SQL CE database. SqlCeConnectionStringFactory writes each
 * property whose value differs from the default named in its attribute.
 */
namespace SELVEREN.Common.Data.SqlCe
{
    public class SqlCeConnectionParameters
    {
        public SqlCeConnectionParameters()
        {
            DataSource = string.Empty;
        }

        [SqlCeConnectionStringProperty("Data Source", "")]
        public string DataSource { get; set; }

        [SqlCeConnectionStringProperty("File Mode", SqlCeFileMode.ReadWrite)]
        public SqlCeFileMode FileMode { get; set; }
    }
}
