/*
 * Windows Forms screen for browsing and maintaining rows of the classdomess table. On load it
 * fills comboBox1 with names from classmessinfo and comboBox2 with a blank entry plus seven
 * weekday names, then binds every row to the grid. A change in either combo box re-queries using
 * both current filters. Add and update open FrmNewClass modally with the button text and the grid;
 * delete removes a row by its id and rebinds. Column 0 of the grid is the hidden id that update
 * and delete read, so every select list here must keep id first.
 */
namespace GymnasiuMag
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    public class FrmClassTimeEdit : Form
    {
        private Button btnadd;
        private Button btnclose;
        private Button btndelete;
        private Button btnupdate;
        private IContainer components = null;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private DataGridView dataGridView1;
        private Label label1;
        private Label label2;

        public FrmClassTimeEdit()
        {
            this.InitializeComponent();
        }

        private void btnadd_Click(object sender, EventArgs e)
        {
            // Unlike the update path, no row id is passed here.
            FrmNewClass frmNewClass = new FrmNewClass(this.btnadd.Text, this.dataGridView1, null);
            frmNewClass.ShowDialog();
        }

        private void btnclose_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void btndelete_Click(object sender, EventArgs e)
        {
            // A null DataSource is how this form marks an empty result, because the bind and
            // filter methods set it to null when no rows come back.
            if (this.dataGridView1.DataSource == null)
            {
                MessageBox.Show("没有可删除的课程!");
            }
            else
            {
                // Reads the hidden id from column 0 of the current row. Convert.ToInt32 means only
                // integer text reaches the SQL, and a non-numeric value throws.
                string id = this.dataGridView1[0, this.dataGridView1.CurrentCell.RowIndex].Value.ToString();
                string commandText = "delete from classdomess where id=" + Convert.ToInt32(id) + "";
                if (DBHelper.ExecuteNonQuery(CommandType.Text, commandText, null))
                {
                    MessageBox.Show("删除成功！");
                    // Rebinds the full table, so any combo-box filters in effect are dropped from
                    // the view.
                    this.BindClassMess();
                }
                else
                {
                    MessageBox.Show("删除失败！");
                }
            }
        }

        public void BindClassMess()
        {
            string sql = "select id,classmessname as 课表名称,classname as 课程名称,startclasstime as 上课时间,endclasstime as 下课时间,jiaolian as 教练,weekday as 星期,classnum as 课时数,remark as 备注 from classdomess";
            DataTable table = DBHelper.ExecuteDataTable(CommandType.Text, sql, null);
            // An empty result clears the grid instead of binding an empty table, which makes the
            // update and delete guards report nothing to act on. Column 0 is hidden only after
            // binding, since binding regenerates the columns.
            if (table.Rows.Count != 0)
            {
                this.dataGridView1.DataSource = table;
                this.dataGridView1.Columns[0].Visible = false;
            }
            else
            {
                this.dataGridView1.DataSource = null;
            }
        }

        private void btnupdate_Click(object sender, EventArgs e)
        {
            if (this.dataGridView1.DataSource == null)
            {
                MessageBox.Show("没有可修改的课程!");
            }
            else
            {
                string id = this.dataGridView1[0, this.dataGridView1.CurrentCell.RowIndex].Value.ToString();
                FrmNewClass frmNewClass = new FrmNewClass(this.btnupdate.Text, this.dataGridView1, id);
                frmNewClass.ShowDialog();
            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The "where 1=1" seed lets each optional filter be appended as " and ..." without
            // tracking whether it is the first. For example, weekday 星期一 with comboBox1 blank
            // gives "... where 1=1 and weekday='星期一'".
            string sql = "select id,classmessname as 课表名称,classname as 课程名称,startclasstime as 上课时间,endclasstime as 下课时间,jiaolian as 教练,weekday as 星期,classnum as 课时数,remark as 备注 from classdomess where 1=1";
            // An empty text, including the blank first weekday item, adds no weekday filter.
            // Single quotes are doubled so they stay inside the SQL literal.
            if (this.comboBox2.Text != "")
            {
                sql = sql + " and weekday='" + this.comboBox2.Text.Trim().Replace("'", "''") + "'";
            }
            if (this.comboBox1.Text != "")
            {
                sql = sql + " and classmessname='" + this.comboBox1.Text.Trim().Replace("'", "''") + "'";
            }
            DataTable table = DBHelper.ExecuteDataTable(CommandType.Text, sql, null);
            if (table.Rows.Count != 0)
            {
                this.dataGridView1.DataSource = table;
                this.dataGridView1.Columns[0].Visible = false;
            }
            else
            {
                this.dataGridView1.DataSource = null;
            }
        }

        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Repeats the comboBox1 query so that whichever combo box changes, the result reflects
            // both filters.
            string sql = "select id,classmessname as 课表名称,classname as 课程名称,startclasstime as 上课时间,endclasstime as 下课时间,jiaolian as 教练,weekday as 星期,classnum as 课时数,remark as 备注 from classdomess where 1=1";
            if (this.comboBox2.Text != "")
            {
                sql = sql + " and weekday='" + this.comboBox2.Text.Trim().Replace("'", "''") + "'";
            }
            if (this.comboBox1.Text != "")
            {
                sql = sql + " and classmessname='" + this.comboBox1.Text.Trim().Replace("'", "''") + "'";
            }
            DataTable table = DBHelper.ExecuteDataTable(CommandType.Text, sql, null);
            if (table.Rows.Count != 0)
            {
                this.dataGridView1.DataSource = table;
                this.dataGridView1.Columns[0].Visible = false;
            }
            else
            {
                this.dataGridView1.DataSource = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FrmClassTimeEdit_Load(object sender, EventArgs e)
        {
            string sql = "select * from classmessinfo";
            DataTable table = DBHelper.ExecuteDataTable(CommandType.Text, sql, null);
            if (table.Rows.Count != 0)
            {
                // Adds each classmessname in table order, so duplicate names appear as duplicate
                // items.
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    this.comboBox1.Items.Add(table.Rows[i]["classmessname"].ToString());
                }
            }
            // The leading empty string gives the user a way to clear the weekday filter.
            string[] items = new string[] { "", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六", "星期日" };
            this.comboBox2.Items.AddRange(items);
            // Runs last, after both combo boxes are filled, so the grid opens showing every row
            // with no filter.
            this.BindClassMess();
        }

        /// <summary>
        /// Designer-style setup that places the controls and wires the click, selection-change and
        /// Load handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGridView1 = new DataGridView();
            this.btnadd = new Button();
            this.btnupdate = new Button();
            this.btndelete = new Button();
            this.btnclose = new Button();
            this.comboBox1 = new ComboBox();
            this.comboBox2 = new ComboBox();
            this.label1 = new Label();
            this.label2 = new Label();
            ((ISupportInitialize)this.dataGridView1).BeginInit();
            base.SuspendLayout();
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.BackgroundColor = SystemColors.ActiveCaptionText;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new Point(129, 11);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new Size(488, 272);
            this.dataGridView1.TabIndex = 1;
            this.btnadd.Location = new Point(33, 92);
            this.btnadd.Name = "btnadd";
            this.btnadd.Size = new Size(75, 23);
            this.btnadd.TabIndex = 2;
            this.btnadd.Text = "增加课程";
            this.btnadd.UseVisualStyleBackColor = true;
            this.btnadd.Click += new EventHandler(this.btnadd_Click);
            this.btnupdate.Location = new Point(33, 148);
            this.btnupdate.Name = "btnupdate";
            this.btnupdate.Size = new Size(75, 23);
            this.btnupdate.TabIndex = 3;
            this.btnupdate.Text = "修改课程";
            this.btnupdate.UseVisualStyleBackColor = true;
            this.btnupdate.Click += new EventHandler(this.btnupdate_Click);
            this.btndelete.Location = new Point(33, 204);
            this.btndelete.Name = "btndelete";
            this.btndelete.Size = new Size(75, 23);
            this.btndelete.TabIndex = 4;
            this.btndelete.Text = "删除课程";
            this.btndelete.UseVisualStyleBackColor = true;
            this.btndelete.Click += new EventHandler(this.btndelete_Click);
            this.btnclose.Location = new Point(33, 260);
            this.btnclose.Name = "btnclose";
            this.btnclose.Size = new Size(75, 23);
            this.btnclose.TabIndex = 5;
            this.btnclose.Text = "退出";
            this.btnclose.UseVisualStyleBackColor = true;
            this.btnclose.Click += new EventHandler(this.btnclose_Click);
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(33, 12);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(75, 20);
            this.comboBox1.TabIndex = 6;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new Point(33, 51);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new Size(75, 20);
            this.comboBox2.TabIndex = 7;
            this.comboBox2.SelectedIndexChanged += new EventHandler(this.comboBox2_SelectedIndexChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(17, 24);
            this.label1.TabIndex = 8;
            this.label1.Text = "课\r\n表";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 47);
            this.label2.Name = "label2";
            this.label2.Size = new Size(17, 24);
            this.label2.TabIndex = 9;
            this.label2.Text = "星\r\n期";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(629, 297);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.comboBox2);
            base.Controls.Add(this.comboBox1);
            base.Controls.Add(this.btnclose);
            base.Controls.Add(this.btndelete);
            base.Controls.Add(this.btnupdate);
            base.Controls.Add(this.btnadd);
            base.Controls.Add(this.dataGridView1);
            base.Name = "FrmClassTimeEdit";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "课时安排";
            base.Load += new EventHandler(this.FrmClassTimeEdit_Load);
            ((ISupportInitialize)this.dataGridView1).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
