using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace GymnasiuMag
{
    /// <summary>
    /// Adds a class schedule entry (id null) or modifies the entry with the given id, and refreshes
    /// the schedule grid that FrmClassTimeEdit hands in.
    /// </summary>
    public class FrmNewClass : Form
    {
        private IContainer components = null;
        private DataGridView grid;
        private string id;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private ComboBox cbclassmess;
        private ComboBox cbclass;
        private TextBox txtstart;
        private TextBox txtend;
        private ComboBox cbjl;
        private ComboBox cbweekday;
        private TextBox txtclassnum;
        private TextBox txtremark;
        private Button btnsure;
        private Button btnclose;

        public FrmNewClass(string title, DataGridView grid, string id)
        {
            InitializeComponent();
            this.Text = title;
            this.grid = grid;
            this.id = id;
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
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.label8 = new Label();
            this.cbclassmess = new ComboBox();
            this.cbclass = new ComboBox();
            this.txtstart = new TextBox();
            this.txtend = new TextBox();
            this.cbjl = new ComboBox();
            this.cbweekday = new ComboBox();
            this.txtclassnum = new TextBox();
            this.txtremark = new TextBox();
            this.btnsure = new Button();
            this.btnclose = new Button();
            this.SuspendLayout();
            // 
            // labels
            // 
            Label[] labels = { label1, label2, label3, label4, label5, label6, label7, label8 };
            string[] texts = { "课表名称：", "课程名称：", "上课时间：", "下课时间：", "教    练：", "星    期：", "课 时 数：", "备    注：" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(i % 2 == 0 ? 20 : 225, 18 + i / 2 * 36);
                labels[i].Name = "label" + (i + 1);
                labels[i].Size = new Size(65, 12);
                labels[i].Text = texts[i];
            }
            // 
            // fields
            // 
            Control[] fields = { cbclassmess, cbclass, txtstart, txtend, cbjl, cbweekday, txtclassnum, txtremark };
            string[] names = { "cbclassmess", "cbclass", "txtstart", "txtend", "cbjl", "cbweekday", "txtclassnum", "txtremark" };
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i].Location = new Point(i % 2 == 0 ? 90 : 295, 14 + i / 2 * 36);
                fields[i].Name = names[i];
                fields[i].Size = new Size(110, 20);
                fields[i].TabIndex = i;
            }
            this.cbweekday.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbweekday.Items.AddRange(new object[] { "星期一", "星期二", "星期三", "星期四", "星期五", "星期六", "星期日" });
            this.txtclassnum.Text = "1";
            // 
            // btnsure
            // 
            this.btnsure.Location = new Point(120, 160);
            this.btnsure.Name = "btnsure";
            this.btnsure.Size = new Size(75, 23);
            this.btnsure.TabIndex = 8;
            this.btnsure.Text = "确定";
            this.btnsure.UseVisualStyleBackColor = true;
            this.btnsure.Click += new EventHandler(this.btnsure_Click);
            // 
            // btnclose
            // 
            this.btnclose.Location = new Point(230, 160);
            this.btnclose.Name = "btnclose";
            this.btnclose.Size = new Size(75, 23);
            this.btnclose.TabIndex = 9;
            this.btnclose.Text = "退出";
            this.btnclose.UseVisualStyleBackColor = true;
            this.btnclose.Click += new EventHandler(this.btnclose_Click);
            // 
            // FrmNewClass
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(425, 200);
            this.Controls.AddRange(labels);
            this.Controls.AddRange(fields);
            this.Controls.Add(this.btnsure);
            this.Controls.Add(this.btnclose);
            this.Name = "FrmNewClass";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.FrmNewClass_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void FrmNewClass_Load(object sender, EventArgs e)
        {
            Fill(cbclassmess, "select classmessname from classmessinfo");
            Fill(cbclass, "select classname from classinfo");
            Fill(cbjl, "select empname from employinfo where respons='私人教练'");
            if (id != null)
            {
                // Columns 1 to 8 of the schedule grid hold the fields in the order of this form.
                Control[] fields = { cbclassmess, cbclass, txtstart, txtend, cbjl, cbweekday, txtclassnum, txtremark };
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i].Text = grid[i + 1, grid.CurrentCell.RowIndex].Value.ToString();
                }
            }
        }

        private static void Fill(ComboBox box, string sql)
        {
            DataTable table = DBHelper.ExecuteDataTable(CommandType.Text, sql, null);
            for (int i = 0; i < table.Rows.Count; i++)
            {
                box.Items.Add(table.Rows[i][0].ToString());
            }
        }

        private void btnsure_Click(object sender, EventArgs e)
        {
            string sql = id == null
                ? "insert into classdomess (classmessname,classname,startclasstime,endclasstime,jiaolian,weekday,classnum,remark) values (@classmessname,@classname,@startclasstime,@endclasstime,@jiaolian,@weekday,@classnum,@remark)"
                : "update classdomess set classmessname=@classmessname,classname=@classname,startclasstime=@startclasstime,endclasstime=@endclasstime,jiaolian=@jiaolian,weekday=@weekday,classnum=@classnum,remark=@remark where id=@id";
            SqlParameter[] parms = new SqlParameter[]
            {
                new SqlParameter("@classmessname", cbclassmess.Text.Trim()),
                new SqlParameter("@classname", cbclass.Text.Trim()),
                new SqlParameter("@startclasstime", txtstart.Text.Trim()),
                new SqlParameter("@endclasstime", txtend.Text.Trim()),
                new SqlParameter("@jiaolian", cbjl.Text.Trim()),
                new SqlParameter("@weekday", cbweekday.Text),
                new SqlParameter("@classnum", Convert.ToInt32(txtclassnum.Text.Trim())),
                new SqlParameter("@remark", txtremark.Text.Trim()),
                new SqlParameter("@id", id == null ? 0 : Convert.ToInt32(id))
            };
            if (DBHelper.ExecuteNonQuery(CommandType.Text, sql, parms))
            {
                MessageBox.Show(this.Text + "成功！");
                ((FrmClassTimeEdit)grid.FindForm()).BindClassMess();
                Close();
            }
            else
            {
                MessageBox.Show(this.Text + "失败！");
            }
        }

        private void btnclose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
