/*
 * Lets the user pick a card type and shows a discount for each goods category of that type, using
 * stored procedures called through DBAccess. On load and on every card-type change, the saved
 * discount rows (UP_SortAgio_GetShow) are compared with the full category list
 * (UP_SortAgio_ShowCase). When none are saved, every listed category is written with
 * UP_SortAgio_ADD; when fewer are saved, the trailing extra categories are written. A mouse-up on
 * a cell records its row in inti, and a double-click opens frmSortMod for that row and then
 * reloads the grid. The connection and the loaded tables live in static fields shared by every
 * instance of the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DBMS;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient; 


namespace GymnasiuMag
{
	/// <summary>
	/// frmSortAgio 的摘要说明
	/// </summary>
	public class frmSortAgio : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.Label label2;
        private static string ConnString;
        /// <summary>
        /// Created in the Load handler; the combo box and grid handlers assume Load has already set
        /// it.
        /// </summary>
        private static DBAccess dBAccess;
        /// <summary>
        /// dtMem holds the saved discounts for the selected card type and dtMem1 the full category
        /// list for it; both are refetched on each card-type change.
        /// </summary>
        private static DataTable dtMem;
        private static DataTable dtMem1;
        private static DataTable dtMemFind;
        /// <summary>
        /// Row index last clicked in the grid, read by the double-click handler; reset to 0 on
        /// load, so a double-click without a prior click edits the first row.
        /// </summary>
        private static int inti;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;
		public frmSortAgio()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
			
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose; the base class handles
			// the rest.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{ 
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "卡类别：";
			// 
			// comboBox1
			// 
			this.comboBox1.AllowDrop = true;
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.ImeMode = System.Windows.Forms.ImeMode.KatakanaHalf;
			this.comboBox1.Location = new System.Drawing.Point(72, 16);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(121, 20);
			this.comboBox1.TabIndex = 1;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// dataGrid1
			// 
			this.dataGrid1.AllowSorting = false;
			this.dataGrid1.BackColor = System.Drawing.Color.LemonChiffon;
			this.dataGrid1.BackgroundColor = System.Drawing.Color.LemonChiffon;
			this.dataGrid1.CaptionVisible = false;
			this.dataGrid1.DataMember = "";
			this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid1.Location = new System.Drawing.Point(16, 56);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.PreferredColumnWidth = 86;
			this.dataGrid1.ReadOnly = true;
			this.dataGrid1.RowHeadersVisible = false;
			this.dataGrid1.RowHeaderWidth = 5;
			this.dataGrid1.Size = new System.Drawing.Size(416, 240);
			this.dataGrid1.TabIndex = 2;
			this.dataGrid1.TabStop = false;
			this.dataGrid1.DoubleClick += new System.EventHandler(this.dataGrid1_DoubleClick);
			this.dataGrid1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dataGrid1_MouseUp);
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.Blue;
			this.label2.Location = new System.Drawing.Point(232, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 40);
			this.label2.TabIndex = 3;
			this.label2.Text = "注释：选中表中记录按Enter或双击表中类别设置分类折扣";
			// 
			// frmSortAgio
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(442, 312);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.dataGrid1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSortAgio";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "卡分类折扣设置";
			this.Load += new System.EventHandler(this.frmSortAgio_Load);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Only a hit on a data cell moves the selection; clicks on headers or empty grid space
        /// leave inti unchanged, so a later double-click edits the previously chosen row.
        /// </summary>
        private void dataGrid1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Drawing.Point mousePos = new System.Drawing.Point(e.X, e.Y);
            System.Windows.Forms.DataGrid.HitTestInfo myHitTest = this.dataGrid1.HitTest(mousePos);
            if (myHitTest.Type == System.Windows.Forms.DataGrid.HitTestType.Cell)
            {
                this.dataGrid1.CurrentCell = new System.Windows.Forms.DataGridCell(myHitTest.Row, myHitTest.Column);
                this.dataGrid1.Select(myHitTest.Row);
                inti = myHitTest.Row;
            }
        }

        //*****程序初始化：加载窗体*****
        private void frmSortAgio_Load(object sender, System.EventArgs e)
        {
            try
            {
                string ConnString = "Data source=" + User.ServerName + ";Password=" + User.PWD + ";Initial Catalog=2433;Persist Security Info=True; User ID=" + User.UID + ";Initial Catalog=" + User.DataName + "";
                dBAccess = new DBAccess(ConnString, DBAccess.DataBaseType.SqlDataBase);
                inti = 0;
                // Fills the combo box with card type names; with no card types the method returns
                // before any grid is bound, and the grid stays empty.
                DataTable mydatatable = dBAccess.CallProc("UP_CardType_GetList", "");
                for (int i = 0; i < mydatatable.Rows.Count; i++)
                {
                    this.comboBox1.Items.Add(mydatatable.Rows[i]["CardTypeName"].ToString().Trim());
                }

                if (mydatatable.Rows.Count > 0)
                {
                    // Setting SelectedIndex from -1 to 0 raises SelectedIndexChanged, so the
                    // handler's fetch-and-sync runs once here, before the same steps below run
                    // again.
                    this.comboBox1.SelectedIndex = 0;
                }
                else
                {
                    return;
                }

                dtMem = dBAccess.CallProc("UP_SortAgio_GetShow", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());
                dtMem1 = dBAccess.CallProc("UP_SortAgio_ShowCase", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());
                dtMemFind = dBAccess.CallProc("UP_OddInfo_Show", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());

                // No saved discounts yet: the grid is bound to the category list, and each of its
                // rows is read back from grid columns 0 to 3 and saved; the grid keeps showing the
                // category list rather than a refetch.
                if (dtMem.Rows.Count == 0)
                {
                    dataGrid1.DataSource = dtMem1;
                    for (int i = 0; i < dtMem1.Rows.Count; i++)
                    {
                        dBAccess.CallProc("UP_SortAgio_ADD", "", dataGrid1[i, 0].ToString(), dataGrid1[i, 1].ToString(), dataGrid1[i, 2].ToString(), dataGrid1[i, 3].ToString());
                    }
                }
                else if (dtMem1.Rows.Count > dtMem.Rows.Count)
                {
                    int x = dtMem1.Rows.Count - dtMem.Rows.Count;
                    int y = dtMem1.Rows.Count - 1;
                    // Only the last (ShowCase count - GetShow count) rows of the category list are
                    // added, walking from the end. Example: 10 categories and 7 saved discounts
                    // give x = 3 and y = 9, so rows 9, 8 and 7 are added. This relies on the
                    // missing categories being the trailing rows of the ShowCase result.
                    for (int i = y; i > y - x; i--)
                    {
                        dBAccess.CallProc("UP_SortAgio_ADD", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString(), dtMem1.Rows[i]["类别代码"].ToString(), dtMem1.Rows[i]["商品类别名称"].ToString(), dtMem1.Rows[i]["分类折扣"].ToString());
                        // Refetching after each insert keeps dtMem current; only the final result
                        // is bound below.
                        dtMem = dBAccess.CallProc("UP_SortAgio_GetShow", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());
                    }
                    dataGrid1.DataSource = dtMem;
                }
                else
                {
                    // The saved rows cover at least as many categories as the list, so nothing is
                    // written.
                    dataGrid1.DataSource = dtMem;
                }
            }
            catch//通知数据库是否连通
            {

                // Any exception in the steps above, not only a failed connection, ends here with
                // the same message.
                MessageBox.Show("数据库连接失败！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        //修改折扣
        private void dataGrid1_DoubleClick(object sender, System.EventArgs e)
        {
            // An unbound or empty grid, or a row remembered from a longer list, has nothing to edit.
            DataTable shown = dataGrid1.DataSource as DataTable;
            if (shown == null || inti >= shown.Rows.Count)
                return;
            // Passes columns 0, 2 and 3 of the remembered row; ShowDialog blocks until frmSortMod
            // closes, and the grid is then refetched so edits made there show up.
            frmSortMod mysortmod = new frmSortMod(dataGrid1[inti, 0].ToString(), dataGrid1[inti, 2].ToString(), dataGrid1[inti, 3].ToString());
            mysortmod.ShowDialog();
            dtMem = dBAccess.CallProc("UP_SortAgio_GetShow", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());
            dataGrid1.DataSource = dtMem;
        }

        private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Repeats the Load handler's sync for the newly chosen card type: write all categories
            // when none are saved, otherwise write only the trailing surplus of the category list,
            // then show the result.
            dtMem = dBAccess.CallProc("UP_SortAgio_GetShow", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());
            dtMem1 = dBAccess.CallProc("UP_SortAgio_ShowCase", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());
            dtMemFind = dBAccess.CallProc("UP_OddInfo_Show", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());

            if (dtMem.Rows.Count == 0)
            {
                dataGrid1.DataSource = dtMem1;
                for (int i = 0; i < dtMem1.Rows.Count; i++)
                {
                    dBAccess.CallProc("UP_SortAgio_ADD", "", dataGrid1[i, 0].ToString(), dataGrid1[i, 1].ToString(), dataGrid1[i, 2].ToString(), dataGrid1[i, 3].ToString());
                }
            }
            else if (dtMem1.Rows.Count > dtMem.Rows.Count)
            {
                int x = dtMem1.Rows.Count - dtMem.Rows.Count;
                int y = dtMem1.Rows.Count - 1;
                // With 6 categories and 4 saved rows, x = 2 and y = 5, so rows 5 and 4 are
                // written, each followed by a refetch.
                for (int i = y; i > y - x; i--)
                {
                    dBAccess.CallProc("UP_SortAgio_ADD", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString(), dtMem1.Rows[i]["类别代码"].ToString(), dtMem1.Rows[i]["商品类别名称"].ToString(), dtMem1.Rows[i]["分类折扣"].ToString());
                    dtMem = dBAccess.CallProc("UP_SortAgio_GetShow", "", this.comboBox1.Items[this.comboBox1.SelectedIndex].ToString());
                }
                dataGrid1.DataSource = dtMem;
            }
            else
            {
                dataGrid1.DataSource = dtMem;
            }
        }

        private void button1_Click(object sender, System.EventArgs e)
        {

        }

    }
}
