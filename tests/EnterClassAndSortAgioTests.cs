using System;
using System.Reflection;
using System.Windows.Forms;
using GymnasiuMag;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class EnterClassAndSortAgioTests
    {
        [Fact]
        public void FrmEnterClassListsCountsAndRecordsASession()
        {
            string today = DateTime.Now.ToShortDateString(), yesterday = DateTime.Now.AddDays(-1).ToShortDateString();
            // Only the two 私人教练 employees count as coaches; of the first coach's 瑜伽 classes, C1
            // and C2 each have a session today and C2 one yesterday, so the count expected below
            // is 2, not 3.
            NewDatabase("insert into employinfo values ('张教练','私人教练'), ('李教练','私人教练'), ('王会计','财务');" +
                "insert into classinfo values ('瑜伽'), ('搏击'), ('单车');" +
                "insert into empclassinfo values ('C1','瑜伽','张教练'), ('C2','瑜伽','张教练'), ('C3','搏击','张教练'), ('C4','单车','李教练');" +
                "insert into empenterclass values ('C1','" + today + " 09:00:00'), ('C2','" + today + " 10:00:00'), ('C2','" + yesterday + " 10:00:00')");
            using (FrmEnterClass form = new FrmEnterClass())
            {
                form.Show();
                ComboBox coach = Find<ComboBox>(form, "cbjl"), lesson = Find<ComboBox>(form, "cbclass");
                // Before a coach is chosen the class box holds all three classes.
                Assert.Equal(new object[] { "张教练", "李教练" }, new object[] { coach.Items[0], coach.Items[1] });
                Assert.Equal(2, coach.Items.Count);
                Assert.Equal(3, lesson.Items.Count);

                coach.SelectedIndex = 0;
                // Once the first coach is chosen, the class box holds each of his classes once, 搏击
                // before 瑜伽, although he has two 瑜伽 records.
                Assert.Equal(new object[] { "搏击", "瑜伽" }, new object[] { lesson.Items[0], lesson.Items[1] });
                Assert.Equal(2, lesson.Items.Count);
                lesson.SelectedIndex = 1;
                Assert.Equal("2", Find<TextBox>(form, "txtempnum").Text);
                // The apostrophe in the remark must reach the table unchanged; classhours comes
                // out as 1 although txtclassnum is never set.
                Find<TextBox>(form, "txtremark").Text = "Tom's 晨课";
                Assert.Equal(new[] { "教练张教练可以上课了！" }, WithDialogs(() => Find<Button>(form, "btnsure").PerformClick()));
                var rows = Query("select jiaolian, classname, classhours, empnum, remark from jlenterclass").Rows;
                Assert.Equal(1, rows.Count);
                Assert.Equal(new object[] { "张教练", "瑜伽", 1, 2, "Tom's 晨课" }, rows[0].ItemArray);

                // A class count that is not an integer is refused with a message and adds no row.
                Find<TextBox>(form, "txtclassnum").Text = "一节";
                Assert.Equal(new[] { "课时数必须是整数！" }, WithDialogs(() => Find<Button>(form, "btnsure").PerformClick()));
                Assert.Equal(1, Query("select * from jlenterclass").Rows.Count);

                // Another coach puts his own class in the box, and its count with it.
                coach.SelectedIndex = 1;
                Assert.Equal("单车", lesson.Text);
                Assert.Equal("0", Find<TextBox>(form, "txtempnum").Text);

                coach.SelectedIndex = 0;
                lesson.SelectedIndex = 0;
                // The first coach's 搏击 class has no session today, so the count shows 0 and
                // confirming records nothing.
                Assert.Equal("0", Find<TextBox>(form, "txtempnum").Text);
                Assert.Equal(new[] { "今天没人来上搏击课" }, WithDialogs(() => Find<Button>(form, "btnsure").PerformClick()));
                Assert.Equal(1, Query("select * from jlenterclass").Rows.Count);
            }
        }

        /// <summary>
        /// Two card types with discounts 8.5 and 9.5 and three goods categories, but no SortAgio
        /// rows yet.
        /// </summary>
        private const string CardTypes = "insert into CardType values ('金卡', 8.5), ('银卡', 9.5); insert into GoodsSort values ('01','饮料'), ('02','器材'), ('03','服装');";

        /// <summary>
        /// Lists the SortIDs saved for one card type, sorted and space-separated, e.g. 01 02 03, or
        /// an empty string when none are saved.
        /// </summary>
        private static string SavedCategories(string cardType)
        {
            var rows = Query("select SortID from SortAgio where CardTypeName='" + cardType + "' order by SortID").Rows;
            string ids = "";
            foreach (System.Data.DataRow row in rows)
                ids += row[0] + " ";
            return ids.Trim();
        }

        [Fact]
        public void FrmSortAgioAddsEveryCategoryOnceWhenNoneIsSaved()
        {
            NewDatabase(CardTypes);
            using (frmSortAgio form = new frmSortAgio())
            {
                form.Show();
                ComboBox cardType = Find<ComboBox>(form, "comboBox1");
                Assert.Equal(new object[] { "金卡", "银卡" }, new object[] { cardType.Items[0], cardType.Items[1] });
                // Showing the form fills in only the first card type; 银卡 gets its rows once it is
                // selected.
                Assert.Equal("01 02 03", SavedCategories("金卡"));
                Assert.Equal("", SavedCategories("银卡"));
                cardType.SelectedIndex = 1;
                Assert.Equal("01 02 03", SavedCategories("银卡"));
            }
        }

        [Fact]
        public void FrmSortAgioAddsOnlyTheMissingCategories()
        {
            NewDatabase(CardTypes + "insert into SortAgio values ('金卡','01','饮料',7.0), ('银卡','01','饮料',9.0)");
            using (frmSortAgio form = new frmSortAgio())
            {
                form.Show();
                Assert.Equal("01 02 03", SavedCategories("金卡"));
                // A category that is already saved keeps its own discount of 7.0 instead of 金卡's
                // 8.5.
                Assert.Equal(7.0, Query("select SortAgio from SortAgio where SortID='01' and CardTypeName='金卡'").Rows[0][0]);
                Find<ComboBox>(form, "comboBox1").SelectedIndex = 1;
                Assert.Equal("01 02 03", SavedCategories("银卡"));
            }
        }

        [Fact]
        public void ADiscountEditedInFrmSortModShowsInTheList()
        {
            NewDatabase(CardTypes);
            using (frmSortAgio form = new frmSortAgio())
            {
                form.Show();
                DataGrid grid = Find<DataGrid>(form, "dataGrid1");
                // The handler is private, so it is found through reflection and called the way a
                // double-click would call it.
                MethodInfo doubleClick = typeof(frmSortAgio).GetMethod("dataGrid1_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
                WithDialogs(() => doubleClick.Invoke(form, new object[] { grid, EventArgs.Empty }), dialog =>
                {
                    Assert.IsType<frmSortMod>(dialog);
                    Assert.Equal("饮料", Find<TextBox>(dialog, "txtSortName").Text);
                    Find<TextBox>(dialog, "txtAgio").Text = "6.5";
                    Find<Button>(dialog, "btnOK").PerformClick();
                });
                // Row 0, column 3 is the 饮料 discount just edited; the next category keeps 8.5, the
                // 金卡 discount that new rows start with.
                Assert.Equal(6.5, grid[0, 3]);
                Assert.Equal(8.5, grid[1, 3]);
            }
        }

        [Fact]
        public void ADoubleClickWithNoCardTypesOpensNothing()
        {
            NewDatabase();
            using (frmSortAgio form = new frmSortAgio())
            {
                form.Show();
                MethodInfo doubleClick = typeof(frmSortAgio).GetMethod("dataGrid1_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // With no card types the handler opens no dialog and shows no message box.
                Assert.Empty(WithDialogs(() => doubleClick.Invoke(form, new object[] { Find<DataGrid>(form, "dataGrid1"), EventArgs.Empty })));
            }
        }

        [Fact]
        public void FrmReponseShowsTheFailureWhenTheServerRefusesTheRestore()
        {
            NewDatabase();
            using (frmReponse form = new frmReponse())
            {
                form.Show();
                var messages = WithDialogs(() => Find<Button>(form, "button1").PerformClick());
                Assert.Equal(new[] { "确定要还原数据库吗？", "数据库连接失败！" }, messages);
            }
        }
    }
}
