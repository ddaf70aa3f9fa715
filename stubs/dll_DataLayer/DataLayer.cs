// Stand-in for the maker's data layer library: runs named queries, one file a query
// (<name>.sql in the query folder), through the Oracle client.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;

namespace dll_DataLayer
{
    public class BaseTable : DataTable
    {
        private string path;
        private OracleConnection connection;

        public void setConAndPath(string queryPath, OracleConnection con)
        {
            path = queryPath;
            connection = con;
        }

        /// <summary>
        /// Fills the rows from the named query; returns "" or the error text. The row type and the
        /// flag are not used here.
        /// </summary>
        public string Load(string queryName, List<OracleParameter> parameters, Type rowType, bool flag)
        {
            try
            {
                Clear();
                using (OracleCommand command = createCommand(queryName, parameters))
                using (IDataReader reader = command.ExecuteReader())
                {
                    Load(reader);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public void ExecQuery(string queryName, List<OracleParameter> parameters)
        {
            using (OracleCommand command = createCommand(queryName, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        private OracleCommand createCommand(string queryName, List<OracleParameter> parameters)
        {
            OracleCommand command = new OracleCommand(File.ReadAllText(Path.Combine(path, queryName + ".sql")), connection);
            command.Parameters.AddRange(parameters);
            return command;
        }
    }

    public static class Queries
    {
        public static OracleParameter addParam(OracleType type, object value, string name)
        {
            return new OracleParameter(name, type) { Value = value };
        }
    }

    public static class Enums
    {
        public enum UNKNOWN
        {
        }
    }
}
