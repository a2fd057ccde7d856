/*
 * Records a coach's class session. On load, the coach and class lists are filled from the
 * database. Picking a coach narrows the class list to that coach's classes, and picking a class
 * counts today's attendance for it into a read-only box. Confirming inserts one row with coach,
 * class, date, hours, head count and remark, but only when that count is not zero. The count box
 * is written only by the class handler, so it shows its initial zero until a selection event
 * fires.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace GymnasiuMag
{
    public class FrmEnterClass : Form
    {
        private IContainer components = null;
        private ComboBox cbclass;
        private Label label3;
        private ComboBox cbjl;
        private Label label2;
        private Label label1;
        private Label label4;
        private Label label5;
        private Label label6;
        private Button btnclose;
        private Button btnsure;
        private DateTimePicker dateTimePicker1;
        private TextBox txtclassnum;
        /// <summary>
        /// Disabled, so its value comes only from the attendance count query; confirming compares
        /// its text to "0".
        /// </summary>
        private TextBox txtempnum;
        private TextBox txtremark;

        public FrmEnterClass()
        {
            InitializeComponent();
        }

        private void FrmEnterClass_Load(object sender, EventArgs e)
        {
            // Neither bind sets a selected index, so no change handler runs here and the count box
            // keeps its initial zero.
            BindJl();
            BindClass();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cbclass = new ComboBox();
            this.label3 = new Label();
            this.cbjl = new ComboBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.btnclose = new Button();
            this.btnsure = new Button();
            this.dateTimePicker1 = new DateTimePicker();
            this.txtclassnum = new TextBox();
            this.txtempnum = new TextBox();
            this.txtremark = new TextBox();
            this.SuspendLayout();
            // 
            // cbclass
            // 
            this.cbclass.FormattingEnabled = true;
            this.cbclass.Location = new Point(306, 12);
            this.cbclass.Name = "cbclass";
            this.cbclass.Size = new Size(99, 20);
            this.cbclass.TabIndex = 9;
            this.cbclass.SelectedIndexChanged += new EventHandler(this.cbclass_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(235, 15);
            this.label3.Name = "label3";
            this.label3.Size = new Size(65, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "课    程：";
            // 
            // cbjl
            // 
            this.cbjl.FormattingEnabled = true;
            this.cbjl.Location = new Point(101, 12);
            this.cbjl.Name = "cbjl";
            this.cbjl.Size = new Size(99, 20);
            this.cbjl.TabIndex = 7;
            this.cbjl.SelectedIndexChanged += new EventHandler(this.cbjl_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(30, 15);
            this.label2.Name = "label2";
            this.label2.Size = new Size(65, 12);
            this.label2.TabIndex = 6;
            this.label2.Text = "教    练：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(30, 55);
            this.label1.Name = "label1";
            this.label1.Size = new Size(65, 12);
            this.label1.TabIndex = 10;
            this.label1.Text = "上课时间：";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(30, 91);
            this.label4.Name = "label4";
            this.label4.Size = new Size(65, 12);
            this.label4.TabIndex = 11;
            this.label4.Text = "课 时 数：";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(235, 91);
            this.label5.Name = "label5";
            this.label5.Size = new Size(65, 12);
            this.label5.TabIndex = 12;
            this.label5.Text = "上课人数：";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(30, 130);
            this.label6.Name = "label6";
            this.label6.Size = new Size(65, 12);
            this.label6.TabIndex = 13;
            this.label6.Text = "备    注：";
            // 
            // btnclose
            // 
            this.btnclose.Location = new Point(225, 177);
            this.btnclose.Name = "btnclose";
            this.btnclose.Size = new Size(75, 23);
            this.btnclose.TabIndex = 22;
            this.btnclose.Text = "退出";
            this.btnclose.UseVisualStyleBackColor = true;
            this.btnclose.Click += new EventHandler(this.btnclose_Click);
            // 
            // btnsure
            // 
            this.btnsure.Location = new Point(118, 177);
            this.btnsure.Name = "btnsure";
            this.btnsure.Size = new Size(75, 23);
            this.btnsure.TabIndex = 21;
            this.btnsure.Text = "确定";
            this.btnsure.UseVisualStyleBackColor = true;
            this.btnsure.Click += new EventHandler(this.btnsure_Click);
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Format = DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new Point(101, 51);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new Size(99, 21);
            this.dateTimePicker1.TabIndex = 23;
            // 
            // txtclassnum
            // 
            this.txtclassnum.Location = new Point(100, 88);
            this.txtclassnum.Name = "txtclassnum";
            this.txtclassnum.Size = new Size(100, 21);
            this.txtclassnum.TabIndex = 24;
            this.txtclassnum.Text = "1";
            // 
            // txtempnum
            // 
            this.txtempnum.Enabled = false;
            this.txtempnum.Location = new Point(305, 88);
            this.txtempnum.Name = "txtempnum";
            this.txtempnum.Size = new Size(100, 21);
            this.txtempnum.TabIndex = 25;
            this.txtempnum.Text = "0";
            // 
            // txtremark
            // 
            this.txtremark.Location = new Point(100, 127);
            this.txtremark.Name = "txtremark";
            this.txtremark.Size = new Size(305, 21);
            this.txtremark.TabIndex = 26;
            // 
            // FrmEnterClass
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(432, 220);
            this.Controls.Add(this.txtremark);
            this.Controls.Add(this.txtempnum);
            this.Controls.Add(this.txtclassnum);
            this.Controls.Add(this.dateTimePicker1);
            this.Controls.Add(this.btnclose);
            this.Controls.Add(this.btnsure);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbclass);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbjl);
            this.Controls.Add(this.label2);
            this.Name = "FrmEnterClass";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "上课登记";
            this.Load += new EventHandler(this.FrmEnterClass_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public void BindJl()
        {
            string comm = "select * from employinfo where respons='私人教练'";
            DataTable dataTable = DBHelper.ExecuteDataTable(CommandType.Text, comm, null);
            // Text is set before any item exists, so it matches no item and leaves the selection
            // unset; items are appended without clearing, so a second call would list every coach
            // twice.
            if (dataTable.Rows.Count > 0)
            {
                this.cbjl.Text = dataTable.Rows[0]["empname"].ToString();
                for (int num = 0; num < dataTable.Rows.Count; num++)
                {
                    this.cbjl.Items.Add(dataTable.Rows[num]["empname"].ToString());
                }
            }
            else
            {
                this.cbjl.Text = "";
            }
        }

        public void BindClass()
        {
            // Lists every class, not just one coach's; the coach handler later replaces this list.
            string comm = "select * from classinfo";
            DataTable dataTable = DBHelper.ExecuteDataTable(CommandType.Text, comm, null);
            if (dataTable.Rows.Count > 0)
            {
                this.cbclass.Text = dataTable.Rows[0]["classname"].ToString();
                for (int num = 0; num < dataTable.Rows.Count; num++)
                {
                    this.cbclass.Items.Add(dataTable.Rows[num]["classname"].ToString());
                }
            }
            else
            {
                this.cbclass.Text = "";
            }
        }

        private void btnsure_Click(object sender, EventArgs e)
        {
            // A zero count blocks the insert and only reports that nobody attended this class.
            if (this.txtempnum.Text == "0")
            {
                MessageBox.Show("今天没人来上" + this.cbclass.Text.Trim() + "课");
            }
            else
            {
                int classhours;
                // Input such as "1.5" or "abc" fails here and returns before any database call.
                if (!int.TryParse(this.txtclassnum.Text.Trim(), out classhours))
                {
                    MessageBox.Show("课时数必须是整数！");
                    return;
                }
                // No column list is given, so the six values must stay in the table's column
                // order.
                string comm = "insert into jlenterclass values(@jiaolian,@classname,@enterdate,@classhours,@empnum,@remark)";
                SqlParameter[] parms = new SqlParameter[]
                {
                    new SqlParameter("@jiaolian", this.cbjl.Text.Trim()),
                    new SqlParameter("@classname", this.cbclass.Text.Trim()),
                    new SqlParameter("@enterdate", this.dateTimePicker1.Text),
                    new SqlParameter("@classhours", classhours),
                    new SqlParameter("@empnum", Convert.ToInt32(this.txtempnum.Text.Trim())),
                    new SqlParameter("@remark", this.txtremark.Text.Trim())
                };
                // A false result is reported as a connection failure and nothing is retried.
                if (DBHelper.ExecuteNonQuery(CommandType.Text, comm, parms))
                {
                    MessageBox.Show("教练" + this.cbjl.Text.Trim() + "可以上课了！");
                }
                else
                {
                    MessageBox.Show("数据库连接失败!");
                }
            }
        }

        private void cbjl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Cleared first so the list holds only this coach's classes; group by removes repeats
            // when a class appears in several rows.
            this.cbclass.Items.Clear();
            string comm = "select classname from empclassinfo where jiaolian=@jiaolian group by classname";
            DataTable dataTable = DBHelper.ExecuteDataTable(CommandType.Text, comm, new SqlParameter[] { new SqlParameter("@jiaolian", this.cbjl.Text.Trim()) });
            if (dataTable.Rows.Count > 0)
            {
                this.cbclass.Text = dataTable.Rows[0]["classname"].ToString();
                for (int num = 0; num < dataTable.Rows.Count; num++)
                {
                    this.cbclass.Items.Add(dataTable.Rows[num]["classname"].ToString());
                }
            }
            else
            {
                this.cbclass.Text = "";
            }
            // Setting the class text raises no SelectedIndexChanged, so the count is taken again here.
            cbclass_SelectedIndexChanged(sender, e);
        }

        private void cbclass_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Counts attendance rows whose card belongs to the chosen class and whose start time
            // falls on today's local date, e.g. an 18:30 check-in today is inside the 00:00:00 to
            // 23:59:59 window.
            string comm = "select count(*) from empclassinfo ,empenterclass where empclassinfo.cardno=empenterclass.empcardno and classname=@classname"
                + " and empenterclass.starttime between '"
                + DateTime.Now.ToShortDateString()
                + " 00:00:00' and '"
                + DateTime.Now.ToShortDateString()
                + " 23:59:59'";
            DataTable dataTable = DBHelper.ExecuteDataTable(CommandType.Text, comm, new SqlParameter[] { new SqlParameter("@classname", this.cbclass.Text.Trim()) });
            // count(*) yields one row even when nothing matches, so the box gets "0" in that case.
            if (dataTable.Rows.Count > 0)
            {
                this.txtempnum.Text = dataTable.Rows[0][0].ToString();
            }
        }

        private void btnclose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
