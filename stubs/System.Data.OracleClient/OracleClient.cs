// Stand-in for the Oracle client, whose native library and server are not here: keeps the data
// in a SQLite file (the connection string's Data Source) through Debian's Mono.Data.Sqlite.
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OracleClient
{
    public enum OracleType
    {
        VarChar,
        DateTime,
        Int32
    }

    public sealed class OracleConnection : IDisposable
    {
        internal SqliteConnection Connection { get; private set; }

        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Only the Data Source key is kept, as the SQLite file path; User ID, Password and
            // every other key are dropped, whereas the Oracle client uses them to log on to a
            // server.
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = builder["Data Source"].ToString() }.ToString());
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public sealed class OracleParameter
    {
        public OracleParameter(string name, OracleType oracleType)
        {
            ParameterName = name;
            OracleType = oracleType;
        }

        public string ParameterName { get; set; }
        public OracleType OracleType { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Runs SQL with :name parameters on the connection's SQLite file.
    /// </summary>
    public sealed class OracleCommand : IDisposable
    {
        private readonly SqliteCommand command;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            command = new SqliteCommand(commandText, connection.Connection);
            Parameters = new List<OracleParameter>();
        }

        public List<OracleParameter> Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            bind();
            return command.ExecuteNonQuery();
        }

        public IDataReader ExecuteReader()
        {
            bind();
            return command.ExecuteReader();
        }

        public void Dispose()
        {
            command.Dispose();
        }

        private void bind()
        {
            command.Parameters.Clear();
            foreach (OracleParameter parameter in Parameters)
                command.Parameters.Add(new SqliteParameter(":" + parameter.ParameterName, parameter.Value));
        }
    }
}
