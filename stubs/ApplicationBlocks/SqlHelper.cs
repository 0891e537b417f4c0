// Stand-in for Microsoft.ApplicationBlocks.Data (the Data Access Application Block), which no registry serves:
// the SqlHelper calls the data layer makes, over the real System.Data.SqlClient.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    /// <summary>
    /// No method here checks its connection string, unlike the Data Access Application Block, which
    /// throws ArgumentNullException for a null or empty one; here such a string fails only when
    /// SqlConnection opens.
    /// </summary>
    public sealed class SqlHelper
    {
        private SqlHelper() { }

        private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            // Every command gets a 300-second timeout, where the Data Access Application Block
            // leaves SqlCommand's default of 30 seconds.
            SqlCommand command = new SqlCommand(commandText, connection) { CommandType = commandType, CommandTimeout = 300 };
            if (commandParameters != null)
            {
                foreach (SqlParameter p in commandParameters)
                {
                    if (p == null)
                        continue;
                    if ((p.Direction == ParameterDirection.InputOutput || p.Direction == ParameterDirection.Input) && p.Value == null)
                        p.Value = System.DBNull.Value;
                    command.Parameters.Add(p);
                }
            }
            return command;
        }

        /// <summary>
        /// Runs the command and returns a reader that closes its connection when it is closed
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters);
                SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                return reader;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
                {
                    int result = command.ExecuteNonQuery();
                    command.Parameters.Clear();
                    return result;
                }
            }
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
                {
                    object result = command.ExecuteScalar();
                    command.Parameters.Clear();
                    return result;
                }
            }
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    DataSet dataSet = new DataSet();
                    adapter.Fill(dataSet);
                    command.Parameters.Clear();
                    return dataSet;
                }
            }
        }
    }
}
