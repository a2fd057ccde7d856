using System.Windows.Forms;
using GymnasiuMag;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class ClassScheduleTests
    {
        /// <summary>
        /// Seeds two timetables and three entries in this order: 春季课表 瑜伽 on 星期一 at 09:00, 春季课表 搏击
        /// on 星期三 at 19:00 and 夏季课表 瑜伽 on 星期一 at 08:00; the tests count on that order, so the
        /// grid's second row is the 搏击 entry.
        /// </summary>
        private const string Schedule =
            "insert into classmessinfo values ('春季课表'); insert into classmessinfo values ('夏季课表');" +
            "insert into classinfo values ('瑜伽'); insert into employinfo values ('张教练', '私人教练');" +
            "insert into classdomess (classmessname,classname,startclasstime,endclasstime,jiaolian,weekday,classnum,remark) values " +
            "('春季课表','瑜伽','09:00','10:00','张教练','星期一',1,''), ('春季课表','搏击','19:00','20:00','张教练','星期三',2,''), ('夏季课表','瑜伽','08:00','09:00','张教练','星期一',1,'')";

        /// <summary>
        /// The form is shown so that its grid is filled before the caller reads it; each caller
        /// disposes the form with using.
        /// </summary>
        private static FrmClassTimeEdit Open(out DataGridView grid)
        {
            FrmClassTimeEdit form = new FrmClassTimeEdit();
            form.Show();
            grid = Find<DataGridView>(form, "dataGridView1");
            return form;
        }

        [Fact]
        public void ListsEveryEntryAndEachFilterNarrowsIt()
        {
            NewDatabase(Schedule);
            DataGridView grid;
            using (FrmClassTimeEdit form = Open(out grid))
            {
                Assert.Equal(3, grid.Rows.Count);
                ComboBox weekday = Find<ComboBox>(form, "comboBox2");
                // Choosing 星期一 leaves the Monday entries of both timetables; choosing 春季课表 after
                // that leaves only the entry that matches both, so the two filters combine rather
                // than replace each other.
                weekday.SelectedIndex = weekday.Items.IndexOf("星期一");
                Assert.Equal(2, grid.Rows.Count);
                ComboBox schedule = Find<ComboBox>(form, "comboBox1");
                schedule.SelectedIndex = schedule.Items.IndexOf("春季课表");
                Assert.Single(grid.Rows);
                // Column 3 holds the start time, so the one row left is the 09:00 瑜伽 entry.
                Assert.Equal("09:00", grid[3, 0].Value);
            }
        }

        [Fact]
        public void DeleteRemovesTheSelectedEntry()
        {
            NewDatabase(Schedule);
            DataGridView grid;
            using (FrmClassTimeEdit form = Open(out grid))
            {
                // Making a cell of row 1 current selects the 搏击 entry, which is what the delete
                // button acts on; the success text is the only message expected.
                grid.CurrentCell = grid[1, 1];
                Assert.Equal(new[] { "删除成功！" }, WithDialogs(() => Find<Button>(form, "btndelete").PerformClick()));
                Assert.Equal(2, grid.Rows.Count);
                // The entry must be gone from the table too, not only from the grid.
                Assert.Equal(0, Query("select * from classdomess where classname='搏击'").Rows.Count);
            }
        }

        [Fact]
        public void DeleteOnAnEmptyGridSaysSoAndTouchesNothing()
        {
            NewDatabase("insert into classmessinfo values ('春季课表')");
            DataGridView grid;
            using (FrmClassTimeEdit form = Open(out grid))
            {
                // With no entries the grid is left unbound rather than bound to an empty table,
                // and delete must say there is nothing to remove while leaving the timetable row
                // in place.
                Assert.Null(grid.DataSource);
                Assert.Equal(new[] { "没有可删除的课程!" }, WithDialogs(() => Find<Button>(form, "btndelete").PerformClick()));
                Assert.Equal(1, Query("select * from classmessinfo").Rows.Count);
            }
        }

        [Fact]
        public void AnEntryAddedThroughFrmNewClassShowsInTheGrid()
        {
            NewDatabase(Schedule);
            DataGridView grid;
            using (FrmClassTimeEdit form = Open(out grid))
            {
                // The add button opens the modal 增加课程 dialog; the callback fills it in and
                // confirms, and the success text is the only message box.
                var messages = WithDialogs(() => Find<Button>(form, "btnadd").PerformClick(), dialog =>
                {
                    Assert.Equal("增加课程", dialog.Text);
                    // Index 1 of the timetable box is the second timetable, 夏季课表, and index 4 of
                    // the weekday box gives 星期五, as the row checked below expects.
                    Find<ComboBox>(dialog, "cbclassmess").SelectedIndex = 1;
                    Find<ComboBox>(dialog, "cbclass").SelectedIndex = 0;
                    Find<TextBox>(dialog, "txtstart").Text = "20:00";
                    Find<TextBox>(dialog, "txtend").Text = "21:00";
                    Find<ComboBox>(dialog, "cbjl").SelectedIndex = 0;
                    Find<ComboBox>(dialog, "cbweekday").SelectedIndex = 4;
                    Find<TextBox>(dialog, "txtclassnum").Text = "2";
                    Find<Button>(dialog, "btnsure").PerformClick();
                });
                Assert.Equal(new[] { "增加课程成功！" }, messages);
                Assert.Equal(4, grid.Rows.Count);
                // The new entry comes fourth with id 4, all nine columns in table order, classnum
                // read back as an int and the unset remark as an empty string.
                Assert.Equal(new object[] { 4, "夏季课表", "瑜伽", "20:00", "21:00", "张教练", "星期五", 2, "" }, ((System.Data.DataRowView)grid.Rows[3].DataBoundItem).Row.ItemArray);
            }
        }

        [Fact]
        public void ModifyingChangesTheSelectedEntryAndNoOther()
        {
            NewDatabase(Schedule);
            DataGridView grid;
            using (FrmClassTimeEdit form = Open(out grid))
            {
                grid.CurrentCell = grid[1, 1];
                var messages = WithDialogs(() => Find<Button>(form, "btnupdate").PerformClick(), dialog =>
                {
                    // The dialog opens already filled in from the selected 搏击 entry.
                    Assert.Equal("19:00", Find<TextBox>(dialog, "txtstart").Text);
                    Assert.Equal("星期三", Find<ComboBox>(dialog, "cbweekday").Text);
                    Find<TextBox>(dialog, "txtstart").Text = "18:30";
                    Find<Button>(dialog, "btnsure").PerformClick();
                });
                Assert.Equal(new[] { "修改课程成功！" }, messages);
                Assert.Equal("18:30", grid[3, 1].Value);
                var rows = Query("select startclasstime from classdomess order by id").Rows;
                // Read back by id, only the second entry's start time changed; the other two keep
                // 09:00 and 08:00.
                Assert.Equal(new object[] { "09:00", "18:30", "08:00" }, new[] { rows[0][0], rows[1][0], rows[2][0] });
            }
        }
    }
}
