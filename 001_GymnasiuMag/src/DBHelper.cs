/*
 * Builds a connection string from User's static fields and runs one command per call, each on its
 * own connection that the using block disposes. CreateCommand gives both entry points the same
 * command setup.
 */
using System.Data;
using System.Data.SqlClient;

namespace GymnasiuMag
{
    /// <summary>
    /// Runs the forms' SQL on the database that User names.
    /// </summary>
    public static class DBHelper
    {
        private static string ConnString
        {
            get
            {
                // Rebuilt on every read, so a change to User applies from the next call on.
                return "Data source=" + User.ServerName + ";Password=" + User.PWD + ";Persist Security Info=True; User ID=" + User.UID + ";Initial Catalog=" + User.DataName + "";
            }
        }

        private static SqlCommand CreateCommand(SqlConnection conn, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            SqlCommand cmd = new SqlCommand(cmdText, conn);
            cmd.CommandType = cmdType;
            // A null array sends the command with no parameters.
            if (cmdParms != null)
                cmd.Parameters.AddRange(cmdParms);
            return cmd;
        }

        public static DataTable ExecuteDataTable(CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            using (SqlConnection conn = new SqlConnection(ConnString))
            {
                DataTable table = new DataTable();
                // Fill opens the closed connection and closes it again itself; a SqlException is
                // not caught here.
                new SqlDataAdapter(CreateCommand(conn, cmdType, cmdText, cmdParms)).Fill(table);
                return table;
            }
        }

        /// <summary>
        /// True when the statement ran and changed at least one row; false when it changed none or
        /// the database refused it.
        /// </summary>
        public static bool ExecuteNonQuery(CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            using (SqlConnection conn = new SqlConnection(ConnString))
            {
                try
                {
                    conn.Open();
                    // ExecuteNonQuery gives -1 when no row count is reported, so such a statement
                    // also yields false.
                    return CreateCommand(conn, cmdType, cmdText, cmdParms).ExecuteNonQuery() > 0;
                }
                catch (SqlException)
                {
                    return false;
                }
            }
        }
    }
}
