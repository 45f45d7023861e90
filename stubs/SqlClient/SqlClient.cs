// Stands in for System.Data.SqlClient / SQL Server: hands each command on to a local MariaDB through MySqlConnector, at the connection string in the environment variable MIBERA_MARIADB (default below), so the host names in the given connection string are never contacted.
using System;
using System.Data;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        private const string DefaultMariaDb = "Server=127.0.0.1;Port=3306;Database=mibera;User ID=mibera;Password=mibera";

        internal readonly MySqlConnection Inner;

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
            string target = Environment.GetEnvironmentVariable("MIBERA_MARIADB");
            Inner = new MySqlConnection(string.IsNullOrEmpty(target) ? DefaultMariaDb : target);
        }

        /// <summary>The connection string given by the caller (kept, never used to connect).</summary>
        public string ConnectionString { get; }

        public void Open() => Inner.Open();
        public void Close() => Inner.Close();
        public void Dispose() => Inner.Dispose();
    }

    public class SqlCommand : IDisposable
    {
        internal readonly MySqlCommand Inner;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            Inner = new MySqlCommand(cmdText, connection?.Inner);
            Parameters = new SqlParameterCollection(Inner.Parameters);
        }

        public CommandType CommandType
        {
            get => Inner.CommandType;
            set => Inner.CommandType = value;
        }

        public SqlParameterCollection Parameters { get; }

        public int ExecuteNonQuery() => Inner.ExecuteNonQuery();
        public void Dispose() => Inner.Dispose();
    }

    public class SqlParameterCollection
    {
        private readonly MySqlParameterCollection inner;

        internal SqlParameterCollection(MySqlParameterCollection inner) => this.inner = inner;

        // MySqlConnector ignores a leading '@' when matching stored procedure parameters by name.
        public SqlParameter AddWithValue(string parameterName, object value) =>
            new SqlParameter(inner.AddWithValue(parameterName, value));
    }

    public class SqlParameter
    {
        private readonly MySqlParameter inner;

        internal SqlParameter(MySqlParameter inner) => this.inner = inner;

        public string ParameterName
        {
            get => inner.ParameterName;
            set => inner.ParameterName = value;
        }

        public object Value
        {
            get => inner.Value;
            set => inner.Value = value;
        }
    }

    public class SqlDataAdapter : IDisposable
    {
        private readonly MySqlDataAdapter inner;

        public SqlDataAdapter(SqlCommand selectCommand) => inner = new MySqlDataAdapter(selectCommand?.Inner);

        public int Fill(DataSet dataSet) => inner.Fill(dataSet);
        public void Dispose() => inner.Dispose();
    }
}
