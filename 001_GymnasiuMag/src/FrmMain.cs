using System;
using System.Drawing;
using System.Windows.Forms;

namespace GymnasiuMag
{
    /// <summary>
    /// The main window: one button for each form, each opened as a dialog.
    /// </summary>
    public class FrmMain : Form
    {
        private Button btnClassTime;
        private Button btnEnterClass;
        private Button btnSortAgio;
        private Button btnReponse;

        public FrmMain()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.btnClassTime = new Button();
            this.btnEnterClass = new Button();
            this.btnSortAgio = new Button();
            this.btnReponse = new Button();
            this.SuspendLayout();
            Button[] buttons = { btnClassTime, btnEnterClass, btnSortAgio, btnReponse };
            string[] names = { "btnClassTime", "btnEnterClass", "btnSortAgio", "btnReponse" };
            string[] texts = { "课时安排", "上课登记", "卡分类折扣设置", "数据库还原" };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Location = new Point(40, 20 + i * 40);
                buttons[i].Name = names[i];
                buttons[i].Size = new Size(160, 28);
                buttons[i].TabIndex = i;
                buttons[i].Text = texts[i];
                buttons[i].UseVisualStyleBackColor = true;
            }
            this.btnClassTime.Click += (sender, e) => new FrmClassTimeEdit().ShowDialog();
            this.btnEnterClass.Click += (sender, e) => new FrmEnterClass().ShowDialog();
            this.btnSortAgio.Click += (sender, e) => new frmSortAgio().ShowDialog();
            this.btnReponse.Click += (sender, e) => new frmReponse().ShowDialog();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(240, 190);
            this.Controls.AddRange(buttons);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "健身房管理";
            this.ResumeLayout(false);
        }
    }
}
