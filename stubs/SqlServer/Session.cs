// Stand-in for SQL Server (DorneDex): one client connection. It speaks TDS 7.4 (PRELOGIN, LOGIN7,
// SQLBatch, RPC, ATTENTION) and hands every batch and stored-procedure call to MariaDB through
// MySqlConnector, answering with SQL Server's tokens, types and error numbers.
using System.Collections.Concurrent;
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn;

sealed class Session(TcpClient tcp, string mysqlConnectionString)
{
    public const string ServerName = "SQLSTANDIN";
    const ushort CmdSelect = 0xC1;
    static readonly ConcurrentDictionary<string, (string Name, string Mode)[]> ProcParams = new(StringComparer.OrdinalIgnoreCase);

    readonly NetworkStream net = tcp.GetStream();
    TdsWriter w;
    MySqlConnection db;
    string connString;

    record Param(string Name, bool ByRef, TdsType Type, object Value);

    public async Task RunAsync()
    {
        w = new TdsWriter(net);
        try
        {
            tcp.NoDelay = true;
            while (true)
            {
                var (type, data) = await ReadMessageAsync();
                if (data == null) break;
                switch (type)
                {
                    case 18: await PreLoginAsync(); break;
                    case 16: if (!await LoginAsync(data)) return; break;
                    case 1: await BatchAsync(data); break;
                    case 3: await RpcAsync(data); break;
                    // An attention cancels nothing here: each request is answered in full before
                    // the next message is read, so only the acknowledging DONE with the attention
                    // bit goes out, while SQL Server stops the running request.
                    case 6: w.Done(TdsWriter.TokDone, TdsWriter.DoneAttn, 0, 0); await w.FlushAsync(true); break;
                    // Other messages, such as the transaction-manager requests SqlClient sends for
                    // BeginTransaction and Commit, get a bare DONE here: nothing is started on
                    // MariaDB and no transaction ENVCHANGE comes back, unlike SQL Server.
                    default: w.Done(TdsWriter.TokDone, 0, 0, 0); await w.FlushAsync(true); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or EndOfStreamException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine($"connection failed: {e}"); }
        finally
        {
            if (db != null) await db.DisposeAsync();
            tcp.Dispose();
        }
    }

    /// <summary>Joins the packets of one message (until the end-of-message status bit); data null at end of stream.</summary>
    async Task<(byte Type, byte[] Data)> ReadMessageAsync()
    {
        var header = new byte[8];
        var body = new MemoryStream();
        byte type = 0;
        while (true)
        {
            try { await net.ReadExactlyAsync(header); }
            catch (EndOfStreamException) { return (0, null); }
            type = header[0];
            int len = header[2] << 8 | header[3];
            var payload = new byte[len - 8];
            await net.ReadExactlyAsync(payload);
            body.Write(payload);
            if ((header[1] & 1) != 0) return (type, body.ToArray());
        }
    }

    /// <summary>
    /// The client's PRELOGIN options are never read and the answer is fixed; with encryption not
    /// supported no TLS handshake follows, where SQL Server would at least encrypt the login.
    /// </summary>
    async Task PreLoginAsync()
    {
        // options: VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS; then the terminator
        byte[][] values = [[12, 0, 0x07, 0xD0, 0, 0], [2], [0], [0]];
        byte[] ids = [0, 1, 2, 4];
        int offset = ids.Length * 5 + 1;
        var head = new List<byte>();
        var data = new List<byte>();
        for (int i = 0; i < ids.Length; i++)
        {
            head.AddRange([ids[i], (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length]);
            data.AddRange(values[i]);
            offset += values[i].Length;
        }
        head.Add(0xFF);
        w.Bytes([.. head, .. data]);
        await w.FlushAsync(true);
    }

    async Task<bool> LoginAsync(byte[] data)
    {
        var r = new TdsReader(data);
        // Only the packet size, the database and the extension flag are read from LOGIN7: login
        // name and password are ignored and every login is accepted, where SQL Server checks them
        // and fails with error 18456.
        int packetSize = BitConverter.ToInt32(data, 8);
        string Field(int at) { r.Pos = at; int ib = r.U16(), cch = r.U16(); r.Pos = ib; return r.Str(cch); }
        string database = Field(68);
        bool extension = (data[27] & 0x10) != 0;

        var b = new MySqlConnectionStringBuilder(mysqlConnectionString) { AllowUserVariables = true, ConvertZeroDateTime = true, Pooling = false };
        if (database.Length > 0) b.Database = database;
        connString = b.ConnectionString;
        try
        {
            db = new MySqlConnection(connString);
            await db.OpenAsync();
        }
        catch (Exception e)
        {
            w.Error(4060, 1, 11, $"Cannot open database \"{b.Database}\" requested by the login. The login failed. ({e.Message})", "", 1);
            w.Done(TdsWriter.TokDone, TdsWriter.DoneError, 0, 0);
            await w.FlushAsync(true);
            return false;
        }

        // LOGINACK: interface SQL_TSQL, TDS 7.4, program name, version 12.0.2000
        const string prog = "Microsoft SQL Server";
        w.U8(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4);
        w.U8(1); w.Bytes([0x74, 0x00, 0x00, 0x04]); w.BVarChar(prog); w.Bytes([12, 0, 0x07, 0xD0]);
        w.EnvChange(1, db.Database, "master");
        w.U8(0xE3); w.U16(1 + 1 + 5 + 1); w.U8(7); w.U8(5); w.Bytes(TdsType.DefaultCollation); w.U8(0);
        w.EnvChange(2, "us_english", "");
        packetSize = packetSize == 0 ? 4096 : Math.Clamp(packetSize, 512, 32767);
        w.EnvChange(4, packetSize.ToString(), "4096");
        if (extension) { w.U8(0xAE); w.U8(0xFF); } // FEATUREEXTACK: no features
        w.Done(TdsWriter.TokDone, 0, 0, 0);
        await w.FlushAsync(true);
        w.PacketSize = packetSize;
        return true;
    }

    async Task EnsureOpenAsync()
    {
        if (db.State == ConnectionState.Open) return;
        await db.DisposeAsync();
        db = new MySqlConnection(connString);
        await db.OpenAsync();
    }

    static int SkipAllHeaders(byte[] data) => (int)BitConverter.ToUInt32(data, 0);

    async Task BatchAsync(byte[] data)
    {
        string sql = Encoding.Unicode.GetString(data, SkipAllHeaders(data), data.Length - SkipAllHeaders(data));
        try
        {
            await EnsureOpenAsync();
            using var cmd = new MySqlCommand(SqlText.Translate(sql), db) { CommandTimeout = 0 };
            var (sets, affected) = await StreamResultsAsync(cmd, TdsWriter.TokDone);
            w.Done(TdsWriter.TokDone, sets == 0 && affected >= 0 ? TdsWriter.DoneCount : (ushort)0, 0, affected);
        }
        catch (Exception e)
        {
            await WriteErrorAsync(e, "");
            w.Done(TdsWriter.TokDone, TdsWriter.DoneError, 0, 0);
        }
        await w.FlushAsync(true);
    }

    async Task RpcAsync(byte[] data)
    {
        string name = "";
        try
        {
            var r = new TdsReader(data) { Pos = SkipAllHeaders(data) };
            int nameLen = r.U16();
            int procId = nameLen == 0xFFFF ? r.U16() : 0;
            if (nameLen != 0xFFFF) name = r.Str(nameLen);
            r.U16(); // option flags
            var ps = new List<Param>();
            while (r.More && r.Peek() is not (0x80 or 0xFE or 0xFF)) // a batch flag would start another RPC: not used by SqlClient
            {
                string pname = r.BVarChar();
                byte status = r.U8();
                var type = TdsType.Read(r);
                ps.Add(new Param(pname, (status & 1) != 0, type, type.ReadValue(r)));
            }
            await EnsureOpenAsync();
            string bare = Regex.Replace(name, @"[\[\]`""]", "").Split('.')[^1];
            var outValues = procId == 10 || bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)
                ? await ExecuteSqlAsync(ps)
                : await CallProcedureAsync(bare, ps);
            // The return status is always 0, where SQL Server sends the value the procedure
            // returned.
            w.U8(0x79); w.I32(0); // RETURNSTATUS
            for (int i = 0; i < ps.Count; i++)
                if (ps[i].ByRef) w.ReturnValue(i, ps[i].Name, ps[i].Type.ForOutput(), outValues.GetValueOrDefault(ps[i]));
            w.Done(TdsWriter.TokDoneProc, 0, 0, 0);
        }
        catch (Exception e)
        {
            await WriteErrorAsync(e, name);
            w.Done(TdsWriter.TokDoneProc, TdsWriter.DoneError, 0, 0);
        }
        await w.FlushAsync(true);
    }

    /// <summary>sp_executesql: first parameter the statement, second the declarations, the rest named values.</summary>
    async Task<Dictionary<Param, object>> ExecuteSqlAsync(List<Param> ps)
    {
        using var cmd = new MySqlCommand(SqlText.Translate(ps.Count > 0 ? ps[0].Value as string ?? "" : ""), db) { CommandTimeout = 0 };
        foreach (var p in ps.Skip(2)) cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
        await StreamResultsAsync(cmd, TdsWriter.TokDoneInProc);
        // Output parameters of sp_executesql come back with the values they were sent with, since
        // nothing is read back from the statement; SQL Server returns what the statement assigned
        // to them.
        return ps.ToDictionary(p => p, p => p.Value);
    }

    /// <summary>
    /// CALL of the MariaDB procedure of that name; its parameter list decides the order, the caller's
    /// parameters are matched by name (without '@'). OUT/INOUT go through user variables.
    /// </summary>
    async Task<Dictionary<Param, object>> CallProcedureAsync(string proc, List<Param> ps)
    {
        var formal = await GetProcParamsAsync(proc);
        using var cmd = new MySqlCommand { Connection = db, CommandTimeout = 0 };
        var args = new List<string>();
        var sets = new List<string>();
        var outVars = new Dictionary<Param, string>();
        for (int i = 0; i < formal.Length; i++)
        {
            // Sent parameters the MariaDB procedure does not declare are dropped, and declared
            // ones not sent get NULL; SQL Server fails on an unknown name (error 8145) and on a
            // missing parameter without a default (error 201).
            var sent = ps.FirstOrDefault(p => p.Name.TrimStart('@').Equals(formal[i].Name, StringComparison.OrdinalIgnoreCase));
            cmd.Parameters.AddWithValue("@_in" + i, sent?.Value ?? DBNull.Value);
            if (formal[i].Mode is "OUT" or "INOUT")
            {
                sets.Add($"@_out{i} = @_in{i}");
                args.Add("@_out" + i);
                if (sent != null) outVars[sent] = "@_out" + i;
            }
            else args.Add("@_in" + i);
        }
        cmd.CommandText = (sets.Count > 0 ? "SET " + string.Join(", ", sets) + "; " : "")
            + $"CALL `{proc.Replace("`", "")}`({string.Join(", ", args)})";
        var (_, affected) = await StreamResultsAsync(cmd, TdsWriter.TokDoneInProc);

        var result = ps.ToDictionary(p => p, p => outVars.ContainsKey(p) ? null : p.Value);
        if (outVars.Count > 0)
        {
            using var sel = new MySqlCommand("SELECT " + string.Join(", ", outVars.Values), db);
            using var rdr = await sel.ExecuteReaderAsync();
            await rdr.ReadAsync();
            int c = 0;
            foreach (var p in outVars.Keys) result[p] = ValueAt(rdr, c++);
        }
        return result;
    }

    async Task<(string Name, string Mode)[]> GetProcParamsAsync(string proc)
    {
        string key = db.Database + "." + proc;
        if (ProcParams.TryGetValue(key, out var cached)) return cached;
        using var cmd = new MySqlCommand(
            "SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
            "AND SPECIFIC_NAME = @p AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", db);
        cmd.Parameters.AddWithValue("@p", proc);
        var list = new List<(string, string)>();
        using (var rdr = await cmd.ExecuteReaderAsync())
            while (await rdr.ReadAsync()) list.Add((rdr.GetString(0), rdr.GetString(1).ToUpperInvariant()));
        if (list.Count > 0) ProcParams[key] = [.. list]; // a procedure without parameters is looked up again: cheap
        return [.. list];
    }

    /// <summary>
    /// Every result set as COLMETADATA + ROWs + a DONE/DONEINPROC (more, count). Returns the number of
    /// result sets and the rows affected MariaDB reports.
    /// </summary>
    async Task<(int Sets, long Affected)> StreamResultsAsync(MySqlCommand cmd, byte doneToken)
    {
        int sets = 0;
        using var rdr = await cmd.ExecuteReaderAsync();
        do
        {
            if (rdr.FieldCount == 0) continue;
            sets++;
            var cols = rdr.GetColumnSchema().Select(c => (c.ColumnName, TypeOf(c))).ToList();
            w.ColMetadata(cols);
            long rows = 0;
            var values = new object[cols.Count];
            while (await rdr.ReadAsync())
            {
                for (int i = 0; i < values.Length; i++) values[i] = ValueAt(rdr, i);
                w.U8(0xD1);
                for (int i = 0; i < values.Length; i++) cols[i].Item2.WriteValue(w, values[i]);
                if (++rows % 64 == 0 && w.Length > w.PacketSize) await w.FlushAsync(false);
            }
            w.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, CmdSelect, rows);
        } while (await rdr.NextResultAsync());
        await rdr.DisposeAsync();
        return (sets, rdr.RecordsAffected);
    }

    static object ValueAt(MySqlDataReader rdr, int i)
    {
        try { return rdr.IsDBNull(i) ? null : rdr.GetValue(i); }
        catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException or MySqlException) { return null; }
    }

    /// <summary>The SQL Server type a MariaDB column is sent as.</summary>
    static TdsType TypeOf(System.Data.Common.DbColumn c)
    {
        long size = c.ColumnSize ?? 0;
        return ((c as MySqlDbColumn)?.ProviderType ?? MySqlDbType.VarChar) switch
        {
            MySqlDbType.Bool => TdsType.Of(TdsType.BitN, 1),
            MySqlDbType.Bit => size <= 1 ? TdsType.Of(TdsType.BitN, 1) : TdsType.Of(TdsType.IntN, 8),
            MySqlDbType.Byte or MySqlDbType.UByte or MySqlDbType.Int16 or MySqlDbType.UInt16 or MySqlDbType.Int24
                or MySqlDbType.UInt24 or MySqlDbType.Int32 or MySqlDbType.Year => TdsType.Of(TdsType.IntN, 4),
            MySqlDbType.UInt32 or MySqlDbType.Int64 or MySqlDbType.UInt64 => TdsType.Of(TdsType.IntN, 8),
            MySqlDbType.Decimal or MySqlDbType.NewDecimal => TdsType.DecimalOf(c.NumericPrecision ?? 38, c.NumericScale ?? 0),
            MySqlDbType.Float or MySqlDbType.Double => TdsType.Of(TdsType.FltN, 8),
            MySqlDbType.DateTime or MySqlDbType.Timestamp => TdsType.Of(TdsType.DateTimN, 8),
            MySqlDbType.Date or MySqlDbType.Newdate => TdsType.Of(TdsType.DateN, 3),
            MySqlDbType.Time => TdsType.Of(TdsType.TimeN, 0, 0, 7),
            MySqlDbType.Guid => TdsType.Of(TdsType.Guid, 16),
            MySqlDbType.Binary or MySqlDbType.VarBinary or MySqlDbType.TinyBlob or MySqlDbType.Blob or MySqlDbType.MediumBlob
                or MySqlDbType.LongBlob or MySqlDbType.Geometry => TdsType.Of(TdsType.BigVarBin, size > 0 && size <= 8000 ? (int)size : 0xFFFF),
            _ => TdsType.NVarCharOf(size),
        };
    }

    /// <summary>An ERROR token for a failure; MariaDB's errors become SQL Server's where callers look for them.</summary>
    async Task WriteErrorAsync(Exception e, string proc)
    {
        int number = 50000;
        string msg = e.Message;
        if (e is MySqlException me)
        {
            number = me.Number;
            var dup = Regex.Match(msg, @"^Duplicate entry '(.*)' for key '(?:.*\.)?([^.']+)'$", RegexOptions.Singleline);
            if (me.Number == 1062 && dup.Success)
            {
                string key = dup.Groups[2].Value, table = await TableOfIndexAsync(key);
                string kind = key == "PRIMARY" ? "PRIMARY KEY" : "UNIQUE KEY";
                number = 2627;
                msg = $"Violation of {kind} constraint '{key}'. Cannot insert duplicate key in object 'dbo.{table}'. The duplicate key value is ({dup.Groups[1].Value}).";
            }
            else if (me.Number == 1644 || me.SqlState == "45000") number = 50000; // SIGNAL: its message text
            else if (me.Number == 1305) { number = 2812; msg = $"Could not find stored procedure '{proc}'."; }
        }
        else Console.Error.WriteLine($"request failed: {e}");
        w.Error(number, 1, 16, msg, proc, 1);
    }

    async Task<string> TableOfIndexAsync(string index)
    {
        try
        {
            await EnsureOpenAsync();
            using var cmd = new MySqlCommand(
                "SELECT TABLE_NAME FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND INDEX_NAME = @i LIMIT 1", db);
            cmd.Parameters.AddWithValue("@i", index);
            return await cmd.ExecuteScalarAsync() as string ?? "?";
        }
        catch (MySqlException) { return "?"; }
    }
}

/// <summary>The few T-SQL forms callers send as text, made MariaDB's. String literals are left alone.</summary>
static class SqlText
{
    /// <summary>
    /// Only these rewrites are made, and only outside string literals; any other T-SQL syntax
    /// reaches MariaDB as written.
    /// </summary>
    static readonly (Regex From, string To)[] Rules =
    [
        (new(@"\bISNULL\s*\(", RegexOptions.IgnoreCase), "IFNULL("),
        (new(@"\bGETDATE\s*\(\s*\)", RegexOptions.IgnoreCase), "NOW()"),
        (new(@"(\[dbo\]|\bdbo)\s*\.\s*", RegexOptions.IgnoreCase), ""),
        (new(@"\[([^\[\]]*)\]"), "`$1`"),
        (new(@"\bSET\s+NOCOUNT\s+(ON|OFF)\s*;?", RegexOptions.IgnoreCase), ""),
    ];

    public static string Translate(string sql)
    {
        var sb = new StringBuilder();
        int i = 0;
        while (i < sql.Length)
        {
            int q = sql.IndexOf('\'', i);
            string code = q < 0 ? sql[i..] : sql[i..q];
            foreach (var (from, to) in Rules) code = from.Replace(code, to);
            sb.Append(code);
            if (q < 0) break;
            int e = q + 1; // the closing quote; '' is a quote inside the literal
            while (e < sql.Length)
            {
                if (sql[e] == '\'' && (e + 1 >= sql.Length || sql[e + 1] != '\'')) break;
                e += sql[e] == '\'' ? 2 : 1;
            }
            // T-SQL has no backslash escapes: keep backslashes literal for MariaDB
            sb.Append(sql[q..Math.Min(e + 1, sql.Length)].Replace("\\", "\\\\"));
            i = e + 1;
        }
        return sb.ToString();
    }
}
