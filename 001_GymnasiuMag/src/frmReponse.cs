/*
 * Restores a SQL Server database from a backup file the user picks under the application's backup
 * folder. On load, the form builds a connection string from the static User settings and keeps it,
 * plus a DBMS.DBAccess built from it, in static fields. Clicking the button asks for confirmation,
 * then drops and re-creates a stored procedure p_RestoreDb that builds and runs a RESTORE
 * statement. Only after that is the chosen file checked, passed to that procedure through
 * DBAccess, and every process with a given name ended.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
namespace GymnasiuMag
{
	public class frmReponse : System.Windows.Forms.Form
	{
		/// <summary>
		/// Static, so it is shared by every instance of the form; frmReponse_Load sets it and
		/// button1_Click uses it for the raw SqlConnection.
		/// </summary>
		private static string ConnString;
        private System.Windows.Forms.Button button1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Label label1;
        private static DBMS.DBAccess dBAccess;

		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmReponse()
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
		private void InitializeComponent()
		{
            this.button1 = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(24, 56);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 24);
            this.button1.TabIndex = 0;
            this.button1.Text = "还原";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(240, 23);
            this.label1.TabIndex = 4;
            this.label1.Text = "点击还原开始";
            // 
            // frmReponse
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(290, 128);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmReponse";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "数据库还原";
            this.Load += new System.EventHandler(this.frmReponse_Load);
            this.ResumeLayout(false);
		}
		#endregion

		private void frmReponse_Load(object sender, System.EventArgs e)
		{
            try
            {
                // Initial Catalog appears twice; SqlClient uses the last value of a repeated key,
                // so the catalog connected to is User.DataName.
                ConnString = "Data source=" + User.ServerName + ";Password=" + User.PWD + ";Initial Catalog=2433;Persist Security Info=True; User ID=" + User.UID + ";Initial Catalog=" + User.DataName + "";
                dBAccess = new DBMS.DBAccess(ConnString, DBMS.DBAccess.DataBaseType.SQLServer);
            }
            catch
            {
                MessageBox.Show("数据库连接失败！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
            try
            {
                System.Windows.Forms.DialogResult result = MessageBox.Show("确定要还原数据库吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    string backupDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "backup\\";
                    Directory.CreateDirectory(backupDir);
                    openFileDialog1.InitialDirectory = backupDir;
                    // Cleared first, so a cancel is not taken for the file chosen last time.
                    openFileDialog1.FileName = "";
                    // The dialog result is not read; a cancel leaves FileName empty, and that is
                    // only caught at the check further down.
                    openFileDialog1.ShowDialog();

                    SqlConnection conn = new SqlConnection(ConnString);
                    conn.Open();

                    string dropSql = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[p_RestoreDb]') and OBJECTPROPERTY(id, N'IsProcedure') = 1) ";
                    dropSql += "drop procedure [dbo].[p_RestoreDb] ";

                    // The procedure is dropped and re-created on every restore, even if the user
                    // cancelled the dialog.
                    SqlCommand dropCmd = new SqlCommand(dropSql, conn);
                    dropCmd.ExecuteNonQuery();
                    conn.Close();
                    conn.Open();

                    // CREATE PROCEDURE must start its own batch, so it is sent as a separate
                    // command from the drop above.
                    string createSql = "Create  proc p_RestoreDb ";
                    createSql += "@bkfile nvarchar(1000),   ";
                    createSql += "@dbname sysname='',      ";
                    createSql += "@dbpath nvarchar(260)='',  ";
                    createSql += "@retype nvarchar(10)='DB',  ";
                    createSql += "@filenumber int=1,    ";
                    createSql += "@overexist bit=1,      ";
                    createSql += "@killuser bit=1,       ";
                    createSql += "@password nvarchar(20)='' ";
                    createSql += "as ";
                    createSql += "declare @sql varchar(8000) ";
                    // With no @dbname, the name is taken from the file name, e.g.
                    // 'C:\bak\Shop.bak' reversed is 'kab.pohS\kab\:C'; cutting after the first '.'
                    // and before the first '\' leaves 'pohS', which reverses to 'Shop'.
                    createSql += "if isnull(@dbname,'')='' ";
                    createSql += "select @sql=reverse(@bkfile) ";
                    createSql += ",@sql=case when charindex('.',@sql)=0 then @sql  ";
                    createSql += "else substring(@sql,charindex('.',@sql)+1,1000) end ";
                    createSql += ",@sql=case when charindex('\\',@sql)=0 then @sql ";
                    createSql += "else left(@sql,charindex('\\',@sql)-1) end ";
                    createSql += ",@dbname=reverse(@sql) ";
                    // With no @dbpath, the folder of the master database file is used:
                    // 'C:\Data\master.mdf' gives 'C:\Data\', keeping the trailing backslash.
                    createSql += "if isnull(@dbpath,'')=''";
                    createSql += "begin ";
                    createSql += "select @dbpath=rtrim(reverse(filename)) from master..sysfiles where name='master' ";
                    createSql += "select @dbpath=reverse(substring(@dbpath,charindex('\\',@dbpath),4000)) ";
                    createSql += "end ";
                    // For 'Shop' this yields e.g. "restore database Shop from
                    // disk='C:\bak\Shop.bak' with file=1,replace,RECOVERY"; DBNOR gives NORECOVERY
                    // instead, and only DB and DBNOR get replace.
                    createSql += "set @sql='restore '+case @retype when 'LOG' then 'log ' else 'database ' end+@dbname ";
                    createSql += "+' from disk='''+@bkfile+'''' ";
                    createSql += "+' with file='+cast(@filenumber as varchar) ";
                    createSql += "+case when @overexist=1 and @retype in('DB','DBNOR') then ',replace' else '' end ";
                    createSql += "+case @retype when 'DBNOR' then ',NORECOVERY' else ',RECOVERY' end ";
                    createSql += "+case isnull(@password,'') when '' then '' else ',PASSWORD='''+@password+'''' end ";
                    createSql += "if @retype='DB' or @retype='DBNOR' ";
                    createSql += "begin ";
                    createSql += "declare @lfn nvarchar(128),@tp char(1),@i int,@s varchar(1000) ";
                    // Holds the output of RESTORE FILELISTONLY; only the logical name and the type
                    // column are read back.
                    createSql += "create table #tb(ln nvarchar(128),pn nvarchar(260),tp char(1),fgn nvarchar(128),sz numeric(20,0),Msz numeric(20,0)) ";
                    createSql += "set @s='restore filelistonly from disk='''+@bkfile+'''' ";
                    createSql += "++case isnull(@password,'') when '' then '' else ' with PASSWORD='''+@password+'''' end ";
                    createSql += "insert into #tb exec(@s) ";
                    createSql += "declare #f cursor for select ln,tp from #tb ";
                    createSql += "open #f  ";
                    createSql += "fetch next from #f into @lfn,@tp ";
                    createSql += "set @i=0 ";
                    createSql += "while @@fetch_status=0 ";
                    createSql += "begin ";
                    // Each file in the backup is moved to a numbered file under @dbpath: data
                    // files ('D') get .mdf, every other type .ldf, e.g. Shop0.mdf then Shop1.ldf.
                    createSql += "select @sql=@sql+',move '''+@lfn+''' to '''+@dbpath+@dbname+cast(@i as varchar) ";
                    createSql += "+case @tp when 'D' then '.mdf''' else '.ldf''' end ";
                    createSql += ",@i=@i+1 ";
                    createSql += "fetch next from #f into @lfn,@tp ";
                    createSql += "end ";
                    createSql += "close #f ";
                    createSql += "deallocate #f ";
                    createSql += "end ";
                    // Builds one "kill <spid>" statement per session using the target database and
                    // passes the cursor to sp_msforeach_worker with '?' as the command.
                    createSql += "if @overexist=1 and @killuser=1 ";
                    createSql += "begin ";
                    createSql += "declare hCForEach cursor for ";
                    createSql += "select s='kill '+cast(spid as varchar) from master..sysprocesses ";
                    createSql += "where dbid=db_id(@dbname) ";
                    createSql += "exec sp_msforeach_worker '?' ";
                    createSql += "end ";
                    createSql += "exec(@sql) ";

                    SqlCommand createCmd = new SqlCommand(createSql, conn);
                    createCmd.ExecuteNonQuery();
                    conn.Close();

                    // Checked only here, after the procedure has been rebuilt, so a cancelled
                    // dialog still leaves a fresh p_RestoreDb.
                    if (openFileDialog1.FileName == "")
                    {
                        MessageBox.Show("请选择数据库还原文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // The selected file path and fixed values are passed as strings in this order;
                    // how they bind to the procedure's parameters rests with CallProc.
                    dBAccess.CallProc("p_RestoreDb", new string[] { "", openFileDialog1.FileName, "CylaVio", "", "DB", "1", "true", "true", "" });

                    MessageBox.Show("数据库还原成功，连接断开，请重新登录！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Restoring drops the open connections, so every process named evlezo is
                    // ended and the user has to start again and log in.
                    foreach (System.Diagnostics.Process pp in System.Diagnostics.Process.GetProcesses())
                    {
                        // ProcessName has no ".exe" extension, and the comparison is
                        // case-sensitive.
                        if ("evlezo" == pp.ProcessName)
                            pp.Kill();
                    }
                }
                else
                {
                    // Answering No closes the form without touching the database.
                    this.Close();
                }
            }
            catch (Exception)
            {
                // Any exception in the restore path, including the SQL commands, CallProc or Kill,
                // shows this same connection-failure message.
                MessageBox.Show("数据库连接失败！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
		}
	}
}
