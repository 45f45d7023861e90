/*
 * Describes a named database connection; DatabaseActivity opens its SqlConnection with
 * ConnectionStringText.
 */
namespace MIBERA.Workflow.Data
{
    public enum DataSourceType
    {
        MsSql
    }

    public class ConnectionString
    {
        public string Name { get; set; }

        public string ConnectionStringText { get; set; }

        public DataSourceType DatasourceType { get; set; }
    }
}
