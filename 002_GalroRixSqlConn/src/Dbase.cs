using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace GalroRix.SqlConn
{
    public class DBase
    {

        // *******************************
	    // (1) Membuat Interface ke Database
        // *******************************
        protected SqlConnection conn;

        // constructor
        public DBase(string strConn)
        {
            // Only builds the connection object. Each method opens and closes the connection
            // itself.
            ConnectDBase(strConn);
        }
        public SqlConnection myConnection
        {
            get
            {
                return conn;
            }
        }

        private void ConnectDBase(string strConn)
        {
            conn = new SqlConnection(strConn);
        }

        // *******************************
        // (2) Fungsi untuk menampilkan data / record set dari database
        // *******************************
        public DataTable ExecQuery(string query)
        {
            // Create a SqlDataAdapter.
            SqlDataAdapter adapter = new SqlDataAdapter();
            DataTable table = new DataTable();

            adapter.SelectCommand = new SqlCommand(query, conn);
            // Fill would open and close a closed connection by itself. Opening it here means the
            // explicit Close below is what shuts it, also when Fill throws.
            conn.Open();
            try
            {
                adapter.Fill(table);
            }
            finally
            {
                conn.Close();
            }
            return table;
        }


        // *******************************
        // (3a) Fungsi untuk mengeksekusi query secara langsung pada database
        // *******************************

        public int ExecProcedure(string proc, string[] praValue)
        {
            int Result = 0;

            // DeriveParameters needs an open connection to query the procedure's parameters, so
            // the connection is opened before it.
            conn.Open();
            try
            {
                SqlCommand cmd = new SqlCommand(proc, conn);
                //Set the command type: stored procedure.
                cmd.CommandType = CommandType.StoredProcedure;

                // Load the stored procedure's parameter information into this command.
                // Note: requires SqlClient data provider version 1.1 or higher
                SqlCommandBuilder.DeriveParameters(cmd);

                // This count includes the return value slot. A procedure with three inputs gives 4, so
                // praValue[0..2] are used.
                Int32 nParameters = cmd.Parameters.Count;
                // Insert data from the value array to the parameter fields in the stored procedure
            
                for (int i = 1; i < nParameters; i++)
                {
                    // DeriveParameters puts the return value parameter at index 0, so value i-1 fills
                    // parameter i. praValue needs at least Count-1 entries, or indexing throws; extra
                    // entries are ignored. An empty string is sent as database null.
                    if (praValue[i - 1] == "")
                        cmd.Parameters[i].Value = System.DBNull.Value;
                    else
                        cmd.Parameters[i].Value = praValue[i - 1];
                }
                // The returned row count can be -1 when the procedure sets NOCOUNT ON.
                Result = cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
            return Result;
        }


        // *******************************
        // (3c) Fungsi untuk mengeksekusi query secara langsung pada database
        // *******************************

        public DataTable TransferProc(string proc, string[] praValue)
        {
            // Create a SqlDataAdapter.
            SqlDataAdapter adapter = new SqlDataAdapter();
            DataTable table = new DataTable();
            conn.Open();
            try
            {
                SqlCommand cmd = new SqlCommand(proc, conn);
                //Set the command type: stored procedure.
                cmd.CommandType = CommandType.StoredProcedure;

                // Load the stored procedure's parameter information into this command.
                // Note: requires SqlClient data provider version 1.1 or higher
                SqlCommandBuilder.DeriveParameters(cmd);

                Int32 nParameters = cmd.Parameters.Count;
                // Insert data from the value array to the parameter fields in the stored procedure

                for (int i = 1; i < nParameters; i++)
                {
                    // Same mapping as in ExecProcedure: index 0 is the return value, so value i-1
                    // fills parameter i, and an empty string is sent as null.
                    if (praValue[i - 1] == "")
                        cmd.Parameters[i].Value = System.DBNull.Value;
                    else
                        cmd.Parameters[i].Value = praValue[i - 1];
                }

                adapter.SelectCommand = cmd;
                // The connection is already open, so Fill leaves it open, and it is closed in the
                // finally block below.
                adapter.Fill(table);
            }
            finally
            {
                conn.Close();
            }
            return table;
        }
    }
}
