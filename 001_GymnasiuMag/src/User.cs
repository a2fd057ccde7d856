using System.Configuration;

namespace GymnasiuMag
{
    /// <summary>
    /// The SQL Server login that every form connects with, read from the appSettings of the
    /// program's settings file.
    /// </summary>
    public class User
    {
        public static string ServerName = ConfigurationManager.AppSettings["ServerName"];
        public static string UID = ConfigurationManager.AppSettings["UID"];
        public static string PWD = ConfigurationManager.AppSettings["PWD"];
        public static string DataName = ConfigurationManager.AppSettings["DataName"];
    }
}
