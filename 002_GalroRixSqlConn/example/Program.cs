using System;
using System.Data;
using GalroRix.SqlConn;

// Runs each DBase call against the GymnasiuMag schema and prints what comes back.
// Usage: GalroRixSqlConnExample.exe "Data Source=127.0.0.1,1433;User ID=sa;Password=sa;Initial Catalog=CylaVio"
class Program
{
    static void Main(string[] args)
    {
        DBase db = new DBase(args[0]);

        int added = db.ExecProcedure("UP_SortAgio_ADD", new string[] { "金卡", "01", "饮料", "" });
        Console.WriteLine("ExecProcedure UP_SortAgio_ADD: " + added + " row(s) affected");

        Print("ExecQuery", db.ExecQuery("select CardTypeName, SortID, SortName, SortAgio from SortAgio"));
        Print("TransferProc UP_SortAgio_GetShow", db.TransferProc("UP_SortAgio_GetShow", new string[] { "金卡" }));
    }

    static void Print(string title, DataTable table)
    {
        Console.WriteLine(title + ": " + table.Rows.Count + " row(s)");
        foreach (DataRow row in table.Rows)
            Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
    }
}
