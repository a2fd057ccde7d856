// Stand-in for Microsoft SQL Server, for development and tests only: a small TDS server on
// 127.0.0.1 that hands the SQL it receives on to SQLite. It answers only what this project's
// parts send (login without encryption, SQL batches, sp_executesql, stored procedures recorded
// from CREATE PROC, and the parameter look-up behind SqlCommandBuilder.DeriveParameters).
// Usage: SqlServerStandIn.exe <sqlite file> [port, 1433 by default] [schema file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A procedure recorded from CREATE PROC: its parameters and its body.</summary>
    public class Procedure
    {
        public string Name;
        public string Body;
        public List<ProcParam> Params = new List<ProcParam>();
    }

    public class ProcParam
    {
        public string Name;
        public string Type;
        public int Length;
        public object Default;
    }

    public class StandInServer
    {
        private readonly SqliteConnection db;
        private readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        private TcpListener listener;

        public StandInServer(string databaseFile)
        {
            SQLitePCL.Batteries.Init();
            db = new SqliteConnection("Data Source=" + databaseFile);
            db.Open();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            StandInServer server = new StandInServer(args[0]);
            if (args.Length > 2)
                server.RunSchema(args[2]);
            server.Start(args.Length > 1 ? int.Parse(args[1]) : 1433);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Runs the GO-separated batches of a schema file; a batch that fails (a table that
        /// is already there) is reported and skipped.</summary>
        public void RunSchema(string file)
        {
            foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim() == "")
                    continue;
                TdsWriter sink = new TdsWriter();
                if (!Execute(batch, null, sink, false))
                    Console.Error.WriteLine("schema batch skipped: " + sink.LastError);
            }
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread session = new Thread(() => Serve(client));
                session.IsBackground = true;
                session.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = TdsWriter.ReadMessage(stream, out type)) != null)
                    {
                        TdsWriter reply = new TdsWriter();
                        Handle(type, message, reply);
                        reply.Send(stream);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void Handle(byte type, byte[] message, TdsWriter reply)
        {
            switch (type)
            {
                case 0x12: // PRELOGIN: version 11.0, encryption not supported
                    reply.Bytes(0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF);
                    reply.Bytes(11, 0, 0x08, 0x34, 0, 0, 2, 0, 0);
                    break;
                case 0x10: // LOGIN7: any login is accepted
                    int dbOffset = BitConverter.ToUInt16(message, 68), dbLength = BitConverter.ToUInt16(message, 70);
                    string database = dbLength > 0 ? System.Text.Encoding.Unicode.GetString(message, dbOffset, dbLength * 2) : "master";
                    reply.EnvChange(1, database, "master");
                    reply.Bytes(0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0);
                    reply.EnvChange(4, "4096", "4096");
                    reply.LoginAck();
                    reply.Done(0xFD, 0, 0, 0);
                    break;
                case 0x01: // SQL batch
                    int headers = BitConverter.ToInt32(message, 0);
                    Execute(System.Text.Encoding.Unicode.GetString(message, headers, message.Length - headers), null, reply, false);
                    break;
                case 0x03:
                    Rpc(new RpcReader(message), reply);
                    break;
                case 0x06: // attention
                    reply.Done(0xFD, 0x20, 0, 0);
                    break;
                default:
                    reply.Error("The SQL Server stand-in does not handle TDS message type " + type + ".");
                    break;
            }
        }

        private void Rpc(RpcReader rpc, TdsWriter reply)
        {
            Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            List<object> positional = new List<object>();
            string name;
            try
            {
                name = rpc.ReadProcName();
                string paramName;
                object value;
                while (rpc.ReadParam(out paramName, out value))
                {
                    positional.Add(value);
                    if (paramName != "")
                        args[paramName] = value;
                }
            }
            catch (NotSupportedException e)
            {
                reply.Error(e.Message);
                return;
            }
            bool ok;
            if (name == "sp_executesql")
            {
                ok = Execute((string)positional[0], args, reply, true);
            }
            else if (name.EndsWith("sp_procedure_params_100_managed]") || name.EndsWith("sp_procedure_params_100_managed"))
            {
                try
                {
                    DescribeParameters(Regex.Replace(Convert.ToString(args["@procedure_name"]), @"[\[\]]|^dbo\.", ""), reply);
                    ok = true;
                }
                catch (NotSupportedException e)
                {
                    reply.Error(e.Message);
                    return;
                }
            }
            else
            {
                Procedure proc;
                lock (procedures)
                    procedures.TryGetValue(Regex.Replace(name, @"[\[\]]|^dbo\.", ""), out proc);
                if (proc == null)
                {
                    reply.Error("Could not find stored procedure '" + name + "'.", 2812);
                    return;
                }
                Dictionary<string, object> bound = new Dictionary<string, object>();
                foreach (ProcParam p in proc.Params)
                {
                    object value;
                    bound["@" + p.Name] = args.TryGetValue("@" + p.Name, out value) ? value : p.Default;
                }
                ok = Execute(proc.Body, bound, reply, true);
            }
            if (ok)
            {
                reply.Bytes(0x79, 0, 0, 0, 0);
                reply.Done(0xFE, 0, 0xE0, 0);
            }
        }

        /// <summary>The result set of sys.sp_procedure_params_100_managed: the return value first,
        /// then each recorded parameter with its name, direction, type and length.</summary>
        private void DescribeParameters(string procName, TdsWriter reply)
        {
            Procedure proc;
            lock (procedures)
                procedures.TryGetValue(procName, out proc);
            List<object[]> rows = new List<object[]>();
            if (proc != null)
            {
                rows.Add(ParamRow("@RETURN_VALUE", 4, "int", null));
                foreach (ProcParam p in proc.Params)
                    rows.Add(ParamRow("@" + p.Name, 1, p.Type, p.Length));
            }
            string[] names = { "PARAMETER_NAME", "PARAMETER_TYPE", "MANAGED_DATA_TYPE", "DATA_TYPE", "TYPE_NAME", "CHARACTER_MAXIMUM_LENGTH", "NUMERIC_PRECISION", "NUMERIC_SCALE" };
            char[] kinds = { 's', 'h', 'h', 'h', 's', 'i', 'h', 'h' };
            reply.ColumnMetadata(names, kinds);
            foreach (object[] row in rows)
                reply.Row(row, kinds);
            reply.Done(0xFF, 0x11, 0xC1, rows.Count);
        }

        // SQL Server type name -> SqlDbType and OLE DB type numbers.
        private static readonly Dictionary<string, short[]> TypeNumbers = new Dictionary<string, short[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "int", new short[] { 8, 3 } }, { "bit", new short[] { 2, 11 } },
            { "float", new short[] { 6, 5 } }, { "nvarchar", new short[] { 12, 130 } },
        };

        private static object[] ParamRow(string name, short direction, string type, int? length)
        {
            short[] numbers;
            if (!TypeNumbers.TryGetValue(type, out numbers))
                throw new NotSupportedException("The SQL Server stand-in has no parameter type " + type + ".");
            return new object[] { name, direction, numbers[0], numbers[1], type, type == "nvarchar" ? (object)length : null, null, null };
        }

        /// <summary>Runs one batch: records CREATE PROC, otherwise hands the SQL to SQLite and writes
        /// its result sets, row counts or error. Returns false when it failed.</summary>
        private bool Execute(string sql, Dictionary<string, object> args, TdsWriter reply, bool inProc)
        {
            Match create = Regex.Match(sql, @"^\s*create\s+proc(?:edure)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bas\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (create.Success)
            {
                Procedure proc = new Procedure { Name = create.Groups[1].Value, Body = create.Groups[3].Value };
                foreach (Match p in Regex.Matches(create.Groups[2].Value, @"@(\w+)\s+(\w+)(?:\s*\(\s*(\d+)\s*\))?(?:\s*=\s*('(?:[^']|'')*'|[-\w.]+))?", RegexOptions.IgnoreCase))
                {
                    string def = p.Groups[4].Value;
                    proc.Params.Add(new ProcParam
                    {
                        Name = p.Groups[1].Value,
                        Type = p.Groups[2].Value.ToLowerInvariant(),
                        Length = p.Groups[3].Value == "" ? 1 : int.Parse(p.Groups[3].Value),
                        Default = def == "" || def.ToLower() == "null" ? null : def.StartsWith("'") ? def.Substring(1, def.Length - 2).Replace("''", "'") : (object)def
                    });
                }
                lock (procedures)
                    procedures[proc.Name] = proc;
                reply.Done(0xFD, 0, 0, 0);
                return true;
            }
            sql = Regex.Replace(sql, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)", "integer primary key", RegexOptions.IgnoreCase);
            byte doneToken = (byte)(inProc ? 0xFF : 0xFD);
            lock (db)
            {
                try
                {
                    using (SqliteCommand cmd = db.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        if (args != null)
                            foreach (KeyValuePair<string, object> arg in args)
                                cmd.Parameters.AddWithValue(arg.Key, arg.Value ?? DBNull.Value);
                        int affected;
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                    WriteResultSet(reader, reply, doneToken);
                            } while (reader.NextResult());
                            affected = reader.RecordsAffected;
                        }
                        reply.Done(doneToken, affected >= 0 ? 0x10 : 0, 0xC3, affected);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    reply.Error(e.Message);
                    return false;
                }
            }
        }

        private static void WriteResultSet(SqliteDataReader reader, TdsWriter reply, byte doneToken)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            string[] names = new string[reader.FieldCount];
            char[] kinds = new char[reader.FieldCount];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = reader.GetName(i);
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                char kind = declared.Contains("INT") ? 'i' : declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") ? 'd' : 's';
                bool anyText = false, anyReal = false, anyLong = false, anyInt = false;
                foreach (object[] row in rows)
                {
                    object v = row[i];
                    anyText |= v is string || v is byte[];
                    anyReal |= v is double;
                    anyLong |= v is long && ((long)v < int.MinValue || (long)v > int.MaxValue);
                    anyInt |= v is long;
                }
                if (anyText || anyReal || anyInt)
                    kind = anyText ? 's' : anyReal ? 'd' : anyLong ? 'l' : 'i';
                kinds[i] = kind;
            }
            reply.ColumnMetadata(names, kinds);
            foreach (object[] row in rows)
                reply.Row(row, kinds);
            reply.Done(doneToken, 0x11, 0xC1, rows.Count);
        }
    }
}
