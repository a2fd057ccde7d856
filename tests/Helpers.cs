using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GymnasiuMag;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Helpers
    {
        /// <summary>A new database behind a new SQL Server stand-in, with the program's schema and
        /// the given SQL run on it; User points at it. Returns the connection string.</summary>
        public static string NewDatabase(string sql = "")
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            StandInServer server = new StandInServer(file);
            server.RunSchema(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
            server.Start(0);
            User.ServerName = "127.0.0.1," + server.Port;
            User.UID = "sa";
            User.PWD = "sa";
            User.DataName = "CylaVio";
            if (sql != "")
                DBHelper.ExecuteNonQuery(CommandType.Text, sql, null);
            return "Data Source=" + User.ServerName + ";User ID=sa;Password=sa;Initial Catalog=CylaVio";
        }

        public static DataTable Query(string sql)
        {
            return DBHelper.ExecuteDataTable(CommandType.Text, sql, null);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Runs action; each modal dialog that it opens goes to onDialog, except message
        /// boxes: their text is kept and they are answered Yes or OK. Returns the texts.</summary>
        public static List<string> WithDialogs(Action action, Action<Form> onDialog = null)
        {
            List<string> messages = new List<string>();
            HashSet<Form> seen = new HashSet<Form>();
            Exception failure = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Modal || !seen.Add(form))
                        continue;
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        Button yes = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Yes" || b.Text == "OK");
                        if (yes != null)
                            yes.PerformClick();
                        else
                            form.Close();
                    }
                    else if (onDialog != null)
                        // Posted, so that a message box that the dialog opens meets the next tick.
                        form.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                onDialog(form);
                            }
                            catch (Exception ex)
                            {
                                failure = ex;
                                form.Close();
                            }
                        }));
                    else
                        form.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
            if (failure != null)
                throw new AggregateException(failure);
            return messages;
        }
    }
}
