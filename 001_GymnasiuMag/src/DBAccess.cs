using System.Data;
using GalroRix.SqlConn;

namespace DBMS
{
    /// <summary>
    /// The forms' name for GalroRix.SqlConn.DBase: CallProc runs a stored procedure through
    /// TransferProc.
    /// </summary>
    public class DBAccess : DBase
    {
        public enum DataBaseType
        {
            SqlDataBase,
            SQLServer = SqlDataBase
        }

        public DBAccess(string connString, DataBaseType type)
            : base(connString)
        {
        }

        /// <summary>
        /// values[0] stands for the procedure's return value and is not sent; values[1..] fill its
        /// parameters in order, "" as NULL.
        /// </summary>
        public DataTable CallProc(string proc, params string[] values)
        {
            string[] praValue = new string[values.Length - 1];
            System.Array.Copy(values, 1, praValue, 0, praValue.Length);
            return TransferProc(proc, praValue);
        }
    }
}
