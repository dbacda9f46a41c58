// Stand-in for Microsoft SQL Server, which can't run here: a small TDS 7.4 server on 127.0.0.1 that
// speaks enough of the protocol for System.Data.SqlClient. Each database is one SQLite file in the
// data folder, master always present. SQLite runs the SQL; this program only rewrites what SQLite
// can't read, registers the SQL Server functions that the project calls and shows the databases'
// content as SQL Server's catalog (sysobjects, syscolumns, sys.objects ...).
// Start: dotnet SqlServer.dll LOGIN PASSWORD DATAFOLDER [PORT, 1433 by default; 0 takes a free one]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    class Program
    {
        internal static string Login, Password, DataFolder;

        static void Main(string[] args)
        {
            // This stub accepts exactly one login, given on the command line; SQL Server keeps
            // many logins, each with its own rights.
            Login = args[0];
            Password = args[1];
            DataFolder = Path.GetFullPath(args[2]);
            int port = args.Length > 3 ? int.Parse(args[3]) : 1433;
            Directory.CreateDirectory(DataFolder);
            Session.Open("master").Dispose();
            // Listens on the loopback address only, so only clients on this machine can connect,
            // unlike SQL Server, which can listen on any configured address.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: reads its TDS messages and answers them with tokens.
    /// </summary>
    class Session
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        // The catalog, rebuilt in the temp schema before each statement that reads it.
        const string CatalogSql = @"
create temp table sysobjects(id int, name text, xtype text, crdate datetime);
create temp table syscolumns(id int, name text, colid int, colorder int, xtype int, length int, isnullable int, cdefault int);
create temp table systypes(name text, xusertype int, xtype int);
create temp table sysindexes(id int, indid int, name text);
create temp table sysindexkeys(id int, indid int, colid int);
create temp table syscomments(id int, text text);
create temp table sys_extended_properties(major_id int, minor_id int, value text);
create temp table sysdatabases(name text, dbid int, crdate datetime);
create temp view sys_objects as select id object_id, name, crdate create_date, xtype type, 0 is_ms_shipped from sysobjects;
create temp view sys_all_views as select id object_id from sysobjects where xtype = 'V';
create temp view sys_all_sql_modules as select id object_id, text definition from syscomments where id in (select id from sysobjects);";

        // T-SQL that SQLite can't read, and what it reads instead.
        static readonly string[][] Rules =
        {
            new[] { @"\bN'", "'" },
            new[] { @"\bisnull\s*\(", "ifnull(" },
            new[] { @"\bsys\.(\w+)", "sys_$1" },
            new[] { @"\b\w+\.\.", "" },
            new[] { @"(\[dbo\]|\bdbo)\.", "" },
            new[] { @"\b(non)?clustered\b", "" },
            new[] { @"\S+\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER" },
        };

        // Precision and byte length of the fixed-size types, as COLUMNPROPERTY and syscolumns give them.
        static readonly Dictionary<string, int[]> Sizes = "int 10 4,bigint 19 8,smallint 5 2,tinyint 3 1,bit 1 1,float 53 8,real 24 4,money 19 8,datetime 23 8,date 10 3,decimal 18 9,numeric 18 9"
            .Split(',').Select(s => s.Split(' ')).ToDictionary(s => s[0], s => new[] { int.Parse(s[1]), int.Parse(s[2]) });

        readonly Stream stream;
        readonly MemoryStream output = new MemoryStream();
        readonly BinaryWriter w;
        readonly Dictionary<string, long?[]> columnProperties = new Dictionary<string, long?[]>();
        readonly Dictionary<long, string> objectNames = new Dictionary<long, string>();
        string loginDatabase, database;
        SqliteConnection db;

        public Session(Stream stream)
        {
            this.stream = stream;
            w = new BinaryWriter(output);
        }

        static string FileOf(string name)
        {
            return Path.Combine(Program.DataFolder, name + ".db");
        }

        internal static SqliteConnection Open(string name)
        {
            SqliteConnection connection = new SqliteConnection("Pooling=False;Data Source=" + FileOf(name));
            connection.Open();
            Exec(connection, "create table if not exists __objects(name text primary key, type text, crdate datetime, definition text)");
            return connection;
        }

        static SqliteCommand Command(SqliteConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            foreach (KeyValuePair<string, object> p in parameters)
                command.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return command;
        }

        static KeyValuePair<string, object>[] Numbered(object[] values)
        {
            return values.Select((v, i) => new KeyValuePair<string, object>("@p" + i, v)).ToArray();
        }

        static void Exec(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(connection, sql, Numbered(values)))
                command.ExecuteNonQuery();
        }

        static List<object[]> Rows(SqliteDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        static List<object[]> Rows(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(connection, sql, Numbered(values)))
            using (SqliteDataReader reader = command.ExecuteReader())
                return Rows(reader);
        }

        public void Run()
        {
            try
            {
                byte[] header = new byte[8];
                while (true)
                {
                    MemoryStream message = new MemoryStream();
                    bool reset = false;
                    do
                    {
                        stream.ReadExactly(header);
                        reset |= (header[1] & 0x08) != 0;
                        byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                        stream.ReadExactly(body);
                        message.Write(body);
                    } while ((header[1] & 1) == 0);
                    try
                    {
                        Dispatch(header[0], message.ToArray(), reset);
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        output.SetLength(0);
                        // Any failure, SQLite's own messages included, becomes error 50000 at
                        // severity 16, and tokens already written for this message are dropped
                        // first. SQL Server gives each error its own number, such as 208 for an
                        // unknown object.
                        Error(50000, 16, e.Message);
                    }
                    Send();
                }
            }
            catch (IOException)
            {
                // The client has gone.
            }
            finally
            {
                db?.Dispose();
                stream.Dispose();
            }
        }

        void Dispatch(byte type, byte[] message, bool reset)
        {
            if (type == 0x12)
            {
                // PRELOGIN: version 16.0, encryption not supported, so LOGIN7 comes in clear.
                w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                return;
            }
            if (type == 0x10)
            {
                Login(message);
                return;
            }
            if (reset)
                Use(loginDatabase);
            // An attention message only gets a DONE marked as its acknowledgement. Statements here
            // run to the end before the next message is read, so nothing is cancelled, whereas SQL
            // Server stops the running request.
            if (type == 0x01)
            {
                int headers = BitConverter.ToInt32(message, 0);
                Execute(Encoding.Unicode.GetString(message, headers, message.Length - headers), new KeyValuePair<string, object>[0]);
            }
            else if (type == 0x03)
                Rpc(message);
            else if (type == 0x06)
                Done(0x20, 0, 0);
        }

        void Send()
        {
            byte[] payload = output.ToArray();
            output.SetLength(0);
            for (int offset = 0; offset < payload.Length;)
            {
                int n = Math.Min(4088, payload.Length - offset);
                bool last = offset + n == payload.Length;
                // The header's SPID is always 0 here, where SQL Server puts the session id.
                stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
                stream.Write(payload, offset, n);
                offset += n;
            }
        }

        void Login(byte[] m)
        {
            Func<int, string> field = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            byte[] password = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int i = 0; i < password.Length; i++)
            {
                int b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                password[i] = (byte)(b << 4 | b >> 4);
            }
            string user = field(40), name = field(68);
            if (name == "")
                name = "master";
            if (user != Program.Login || Encoding.Unicode.GetString(password) != Program.Password)
                Error(18456, 14, "Login failed for user '" + user + "'.");
            else if (!File.Exists(FileOf(name)))
                Error(4060, 11, "Cannot open database \"" + name + "\" requested by the login. The login failed.");
            else
            {
                loginDatabase = name;
                Use(name);
                Token(0xE3, () => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });
                Token(0xAD, () => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar("SqlServer"); w.Write(new byte[] { 16, 0, 0, 0 }); });
                // The packet size is fixed at 4096, whatever the client asked for in LOGIN7; SQL
                // Server agrees to the requested size within its limits.
                Token(0xE3, () => { w.Write((byte)4); BVarChar("4096"); BVarChar("4096"); });
                Done(0, 0, 0);
            }
        }

        void Use(string name)
        {
            if (!File.Exists(FileOf(name)))
                throw new InvalidOperationException("Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            db?.Dispose();
            db = Open(name);
            Exec(db, CatalogSql);
            db.CreateFunction("COLUMNPROPERTY", (long id, string column, string property) =>
            {
                long?[] p;
                if (!columnProperties.TryGetValue(id + "|" + column, out p))
                    return null;
                property = property.ToLowerInvariant();
                // Only IsIdentity and Precision are told apart, and any other property name gets
                // the scale. SQL Server knows many more properties and gives NULL for an unknown
                // one.
                return property == "isidentity" ? p[0] : property == "precision" ? p[1] : p[2];
            });
            db.CreateFunction("object_name", (long id) => objectNames.TryGetValue(id, out string name) ? name : null);
            Token(0xE3, () => { w.Write((byte)1); BVarChar(name); BVarChar(database ?? "master"); });
            database = name;
        }

        void Rpc(byte[] m)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(m));
            r.ReadBytes(r.ReadInt32() - 4);
            ushort nameLength = r.ReadUInt16();
            string proc = nameLength == 0xFFFF ? r.ReadUInt16().ToString() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            // Only sp_executesql, by name or by its procedure id, is accepted; SQL Server runs any
            // stored procedure called by RPC.
            if (proc != "10" && proc.ToLowerInvariant() != "sp_executesql")
                throw new NotSupportedException("Only sp_executesql can be called here, not " + proc + ".");
            r.ReadUInt16();
            List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
            }
            // The first value is the statement and the second its parameter declarations, which
            // are skipped. Each parameter therefore reaches SQLite as text or null, whatever type
            // it was declared with; SQL Server converts each value to its declared type.
            Execute((string)values[0].Value, values.Skip(2));
        }

        /// <summary>
        /// Reads one parameter value; the callers here send nvarchar(4000) or shorter.
        /// </summary>
        static string ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if ((type != 0xE7 && type != 0xEF) || r.ReadUInt16() == 0xFFFF)
                throw new NotSupportedException("Only nvarchar parameters up to 4000 characters are supported here.");
            r.ReadBytes(5);
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
        }

        static string Unquote(string name)
        {
            return name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
        }

        void Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            // What GetSchema("Databases") sends: its ELSE branch reads master..sysdatabases.
            Match m = Regex.Match(sql, @"^IF OBJECT_ID\(.*ELSE EXEC sp_executesql N'((?:[^']|'')*)'", RegexOptions.Singleline);
            if (m.Success)
                sql = m.Groups[1].Value.Replace("''", "'");
            m = Regex.Match(sql, @"^\s*use\s+(\[[^\]]*(?:\]\][^\]]*)*\]|\w+)\s*;?", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                Use(Unquote(m.Groups[1].Value));
                sql = sql.Substring(m.Length);
            }
            m = Regex.Match(sql, @"^\s*create\s+(database|proc|procedure|table|view)\s+(?:(?:\[dbo\]|dbo)\.)?(\[[^\]]*\]|\w+)", RegexOptions.IgnoreCase);
            string kind = m.Groups[1].Value.ToLowerInvariant(), name = Unquote(m.Groups[2].Value);
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            if (kind == "database")
            {
                if (File.Exists(FileOf(name)))
                    throw new InvalidOperationException("Database '" + name + "' already exists. Choose a different database name.");
                Open(name).Dispose();
                using (SqliteConnection master = Open("master"))
                    Exec(master, "insert or replace into __objects(name, type, crdate) values(@p0, 'D', @p1)", name, now);
                Done(0, 0, 0);
                return;
            }
            if (kind.StartsWith("proc"))
            {
                // Procedures are kept and listed, not run.
                Exec(db, "insert into __objects(name, type, crdate, definition) values(@p0, 'P', @p1, @p2)", name, now, sql.Trim());
                Done(0, 0, 0);
                return;
            }
            if (Regex.IsMatch(sql, @"\bsys", RegexOptions.IgnoreCase))
                Refresh(now);
            Query(Translate(sql), parameters);
            if (kind != "")
                Exec(db, "insert or replace into __objects(name, type, crdate, definition) values(@p0, @p1, @p2, @p3)", name, kind == "table" ? "U" : "V", now, sql.Trim());
        }

        static string Translate(string sql)
        {
            foreach (string[] rule in Rules)
                sql = Regex.Replace(sql, rule[0], rule[1], RegexOptions.IgnoreCase);
            return sql;
        }

        void Query(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            int affected = -1;
            if (sql.Trim() != "")
            {
                using (SqliteCommand command = Command(db, sql, parameters))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                            Result(reader);
                    } while (reader.NextResult());
                    affected = reader.RecordsAffected;
                }
            }
            Done((ushort)(affected < 0 ? 0 : 0x10), 0xC3, Math.Max(affected, 0));
        }

        /// <summary>
        /// Sends one result set. Each column's type comes from its values: integers as int (bigint
        /// where one doesn't fit), reals as float, dates in a column declared as one as datetime,
        /// everything else as nvarchar(max).
        /// </summary>
        void Result(SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            string[] declared = new string[count];
            for (int i = 0; i < count; i++)
            {
                try { declared[i] = reader.GetDataTypeName(i).ToUpperInvariant(); }
                catch (InvalidOperationException) { declared[i] = ""; }
            }
            List<object[]> rows = Rows(reader);
            char[] kinds = new char[count];
            w.Write((byte)0x81);
            w.Write((ushort)count);
            for (int i = 0; i < count; i++)
            {
                List<object> values = rows.Select(row => row[i]).Where(v => v != DBNull.Value).ToList();
                DateTime date;
                kinds[i] = values.Count == 0 ? (declared[i].Contains("INT") ? 'i' : 's')
                    : values.All(v => v is long) ? (values.All(v => (long)v == (int)(long)v) ? 'i' : 'l')
                    : values.All(v => v is long || v is double) ? 'f'
                    : declared[i].Contains("DATE") && values.All(v => v is string && DateTime.TryParse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) ? 'd'
                    : 's';
                w.Write(0);
                w.Write((ushort)1);
                if (kinds[i] == 's')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)0xFFFF);
                    w.Write(Collation);
                }
                else
                    w.Write(new byte[] { kinds[i] == 'f' ? (byte)0x6D : kinds[i] == 'd' ? (byte)0x6F : (byte)0x26, (byte)(kinds[i] == 'i' ? 4 : 8) });
                BVarChar(reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < count; i++)
                    Value(kinds[i], row[i]);
            }
            Done(0x11, 0xC1, rows.Count);
        }

        void Value(char kind, object v)
        {
            if (kind == 's')
            {
                if (v == DBNull.Value)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                w.Write((ulong)text.Length);
                if (text.Length > 0)
                {
                    w.Write(text.Length);
                    w.Write(text);
                }
                w.Write(0);
                return;
            }
            if (v == DBNull.Value)
            {
                w.Write((byte)0);
                return;
            }
            w.Write((byte)(kind == 'i' ? 4 : 8));
            if (kind == 'i')
                w.Write((int)(long)v);
            else if (kind == 'l')
                w.Write((long)v);
            else if (kind == 'f')
                w.Write(Convert.ToDouble(v));
            else
            {
                DateTime d = DateTime.Parse((string)v, CultureInfo.InvariantCulture);
                w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)(d.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
            }
        }

        /// <summary>
        /// Fills the catalog from the databases' real content. An object's creation date is recorded
        /// in __objects when it first appears; __objects itself is kept out of the catalog.
        /// </summary>
        void Refresh(string now)
        {
            foreach (Match table in Regex.Matches(CatalogSql, @"table (\w+)"))
                Exec(db, "delete from temp." + table.Groups[1].Value);
            columnProperties.Clear();
            objectNames.Clear();
            List<object[]> databases;
            using (SqliteConnection master = Open("master"))
            {
                foreach (string file in Directory.GetFiles(Program.DataFolder, "*.db"))
                    Exec(master, "insert or ignore into __objects(name, type, crdate) values(@p0, 'D', @p1)", Path.GetFileNameWithoutExtension(file), now);
                databases = Rows(master, "select name, crdate from __objects where type = 'D' order by name <> 'master', name");
            }
            long dbid = 0;
            foreach (object[] d in databases.Where(d => File.Exists(FileOf((string)d[0]))))
                Exec(db, "insert into temp.sysdatabases values(@p0, @p1, @p2)", d[0], ++dbid, d[1]);

            Exec(db, "delete from __objects where type in ('U', 'V') and name not in (select name from sqlite_master)");
            Exec(db, @"insert into __objects(name, type, crdate) select name, case type when 'table' then 'U' else 'V' end, @p0 from sqlite_master
  where type in ('table', 'view') and name not like 'sqlite%' and name <> '__objects' and name not in (select name from __objects)", now);
            long id = 0;
            Dictionary<string, long> types = new Dictionary<string, long>();
            foreach (object[] o in Rows(db, "select o.name, o.type, o.crdate, ifnull(o.definition, m.sql) from __objects o left join sqlite_master m on m.name = o.name where o.type <> 'D'"))
            {
                // Object ids restart from 1 on each refresh, in __objects' order, so an id holds
                // only until the next refresh; SQL Server keeps an object's id for its lifetime.
                long objectId = ++id;
                string name = (string)o[0], definition = (string)o[3];
                objectNames[objectId] = name;
                // sysobjects here lists only the database's own tables, views and procedures and
                // the primary keys added below, and sys.objects shows is_ms_shipped 0 for all of
                // them. SQL Server's also lists its system tables and every other kind of
                // constraint.
                Exec(db, "insert into temp.sysobjects values(@p0, @p1, @p2, @p3)", objectId, name, o[1], o[2]);
                if ((string)o[1] != "U")
                {
                    Exec(db, "insert into temp.syscomments values(@p0, @p1)", objectId, definition);
                    continue;
                }
                Match identity = Regex.Match(definition, @"\[?(\w+)\]?\s+\[?(\w+)\]?\s+IDENTITY\s*\(", RegexOptions.IgnoreCase);
                bool hasKey = false;
                foreach (object[] c in Rows(db, "select cid + 1, name, type, \"notnull\", dflt_value, pk from pragma_table_info(@p0)", name))
                {
                    string column = (string)c[1];
                    bool isIdentity = identity.Success && identity.Groups[1].Value == column;
                    Match type = Regex.Match((string)c[2], @"^\[?(\w*)\]?\s*(?:\(\s*(\d+)(?:\s*,\s*(\d+))?)?");
                    string typeName = (isIdentity ? identity.Groups[2].Value : type.Groups[1].Value).ToLowerInvariant();
                    int size = type.Groups[2].Success ? int.Parse(type.Groups[2].Value) : 0;
                    int[] fixedSize;
                    long precision = size, length = typeName.StartsWith("n") && typeName.Contains("char") ? size * 2 : size;
                    if (Sizes.TryGetValue(typeName, out fixedSize))
                    {
                        precision = size > 0 ? size : fixedSize[0];
                        length = fixedSize[1];
                    }
                    long xtype;
                    if (!types.TryGetValue(typeName, out xtype))
                    {
                        // Type ids are numbered in the order types are met during this refresh, so
                        // they can change between refreshes and databases; SQL Server's are fixed,
                        // int being 56.
                        types[typeName] = xtype = types.Count + 1;
                        Exec(db, "insert into temp.systypes values(@p0, @p1, @p1)", typeName, xtype);
                    }
                    object cdefault = null;
                    if (c[4] != DBNull.Value)
                    {
                        string text = (string)c[4];
                        cdefault = ++id;
                        Exec(db, "insert into temp.syscomments values(@p0, @p1)", cdefault, text.StartsWith("(") ? text : "(" + text + ")");
                    }
                    bool inKey = (long)c[5] > 0;
                    Exec(db, "insert into temp.syscolumns values(@p0, @p1, @p2, @p2, @p3, @p4, @p5, @p6)", objectId, column, c[0], xtype, length, (long)c[3] == 0 && !inKey ? 1 : 0, cdefault);
                    columnProperties[objectId + "|" + column] = new long?[] { isIdentity ? 1 : 0, precision, type.Groups[3].Success ? long.Parse(type.Groups[3].Value) : 0 };
                    if (inKey)
                    {
                        hasKey = true;
                        Exec(db, "insert into temp.sysindexkeys values(@p0, 1, @p1)", objectId, c[0]);
                    }
                }
                if (hasKey)
                {
                    // Only a primary key gets an index entry, always with indid 1; SQL Server also
                    // lists every other index in sysindexes.
                    Exec(db, "insert into temp.sysobjects values(@p0, @p1, 'PK', @p2)", ++id, "PK_" + name, o[2]);
                    Exec(db, "insert into temp.sysindexes values(@p0, 1, @p1)", objectId, "PK_" + name);
                }
            }
        }

        void Token(byte token, Action body)
        {
            w.Write(token);
            long at = output.Position;
            w.Write((ushort)0);
            body();
            long end = output.Position;
            output.Position = at;
            w.Write((ushort)(end - at - 2));
            output.Position = end;
        }

        void BVarChar(string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        void Error(int number, byte severity, string message)
        {
            Token(0xAA, () =>
            {
                w.Write(number);
                w.Write((byte)1);
                w.Write(severity);
                w.Write((ushort)message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                BVarChar("SqlServer");
                BVarChar("");
                // The line number is always 1, where SQL Server reports the batch line on which
                // the error arose.
                w.Write(1);
            });
            Done(2, 0, 0);
        }

        void Done(ushort status, ushort command, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }
    }
}
