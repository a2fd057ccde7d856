using System;
using System.Data;
using System.Linq;
using GalroRix.SqlConn;
using Xunit;

namespace Tests
{
    public class DBaseTests
    {
        [Fact]
        public void ExecProcedureSendsEmptyAsNullAndTransferProcAndExecQueryReadItBack()
        {
            DBase db = new DBase(Helpers.NewDatabase("insert into CardType values ('金卡', 8.5)"));
            // The empty fourth value is stored as null, so this row reads back with DBNull and is
            // the only match of the is-null query.
            Assert.Equal(1, db.ExecProcedure("UP_SortAgio_ADD", new string[] { "金卡", "01", "饮料", "" }));
            Assert.Equal(1, db.ExecProcedure("UP_SortAgio_ADD", new string[] { "金卡", "02", "器材", "7.5", "ignored" }));

            DataTable shown = db.TransferProc("UP_SortAgio_GetShow", new string[] { "金卡" });
            Assert.Equal(new[] { "卡类别", "类别代码", "商品类别名称", "分类折扣" }, new[] { shown.Columns[0].ColumnName, shown.Columns[1].ColumnName, shown.Columns[2].ColumnName, shown.Columns[3].ColumnName });
            Assert.Equal(new object[] { "金卡", "01", "饮料", DBNull.Value }, shown.Rows[0].ItemArray);
            Assert.Equal(7.5, shown.Rows[1][3]);

            DataTable nulls = db.ExecQuery("select SortName from SortAgio where SortAgio is null");
            Assert.Equal("饮料", Assert.Single(nulls.Rows.Cast<DataRow>())[0]);
        }

        [Fact]
        public void TooFewValuesFailBeforeTheProcedureRuns()
        {
            // One instance throughout: a failed call must leave its connection closed for the next.
            DBase db = new DBase(Helpers.NewDatabase());
            // With too few values neither call reaches the server, so no row is added.
            Assert.Throws<IndexOutOfRangeException>(() => db.ExecProcedure("UP_SortAgio_ADD", new string[] { "金卡", "01" }));
            Assert.Throws<IndexOutOfRangeException>(() => db.TransferProc("UP_SortAgio_GetShow", new string[0]));
            Assert.Equal(0, db.ExecQuery("select * from SortAgio").Rows.Count);
        }

        [Fact]
        public void SqlThatTheServerRefusesRaisesSqlException()
        {
            DBase db = new DBase(Helpers.NewDatabase());
            Assert.Throws<System.Data.SqlClient.SqlException>(() => db.ExecQuery("select * from nosuchtable"));
            Assert.Equal(0, db.ExecQuery("select * from SortAgio").Rows.Count);
        }
    }
}
