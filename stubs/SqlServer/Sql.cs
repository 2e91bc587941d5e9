// Stand-in for SQL Server (not the real thing): turns the site's T-SQL into SQLite and runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Sql
{
    const RegexOptions IC = RegexOptions.IgnoreCase;
    static readonly object DbLock = new object();

    /// <summary>CREATE TABLE script in T-SQL to SQLite: identity keys, (max) sizes, case-insensitive text, GO lines.</summary>
    public static string Schema(string tsql)
    {
        string s = Regex.Replace(tsql, @"^\s*GO\s*$", ";", IC | RegexOptions.Multiline);
        s = Regex.Replace(s, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", IC);
        s = Regex.Replace(s, @"\(\s*max\s*\)", "", IC);
        return Regex.Replace(s, @"(?<=\]\s+)(n?varchar|n?char|n?text)\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", IC);
    }

    /// <summary>Splits a batch into statements and translates each one from T-SQL to SQLite.</summary>
    public static List<string> Statements(string tsql)
    {
        var literals = new List<string>();
        // Mask string literals (dropping the N prefix) so that the rewriting below never looks inside them.
        string masked = Regex.Replace(tsql, @"(\bN)?'(?:[^']|'')*'", m =>
        {
            literals.Add(m.Value.Substring(m.Value.IndexOf('\'')));
            return "\u0001" + (literals.Count - 1) + "\u0002";
        });
        var result = new List<string>();
        foreach (string part in masked.Split(';'))
        {
            if (part.Trim().Length == 0) continue;
            string s = Statement(part);
            result.Add(Regex.Replace(s, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]));
        }
        return result;
    }

    static string Statement(string s)
    {
        var top = Regex.Match(s, @"^\s*SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s", IC);
        if (top.Success) s = "SELECT " + top.Groups[1].Value + s.Substring(top.Length) + "\nLIMIT " + top.Groups[2].Value;
        s = Regex.Replace(s, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", IC);
        // CONVERT(DATE, x) compares the date part only; a parameter compared with it is cut to its date part too.
        s = Regex.Replace(s, @"\bCONVERT\s*\(\s*DATE\s*,\s*([^()]+)\)(\s*(?:=|<>|!=|<=|>=|<|>)\s*)(@\w+)", "date($1)$2date($3)", IC);
        s = Regex.Replace(s, @"\bCONVERT\s*\(\s*DATE\s*,", "date(", IC);
        // '+' next to a string literal joins strings; so does a '+' chained to such a join.
        s = Regex.Replace(s, "(?<=\u0002\\s*)\\+|\\+(?=\\s*\u0001)", "||");
        const string operand = @"[\w@.\[\]\u0001\u0002]+";
        for (string prev = null; prev != s;)
        {
            prev = s;
            s = Regex.Replace(s, @"(\|\|\s*" + operand + @"\s*)\+", "$1||");
            s = Regex.Replace(s, @"\+(\s*" + operand + @"\s*\|\|)", "||$1");
        }
        return s;
    }

    /// <summary>Runs a batch (or the statement of a sp_executesql call) and writes its results as TDS tokens.</summary>
    public static void Run(SqliteConnection db, string tsql, List<(string Name, object Value)> parameters, bool rpc, TokenWriter tw)
    {
        byte doneToken = rpc ? (byte)0xFF : (byte)0xFD;    // DONEINPROC inside a procedure call, DONE in a batch
        ushort final = 0;
        try
        {
            foreach (string statement in Statements(tsql))
            {
                string verb = Regex.Match(statement, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
                ushort curCmd = verb == "INSERT" ? TokenWriter.CmdInsert : verb == "UPDATE" ? TokenWriter.CmdUpdate
                              : verb == "DELETE" ? TokenWriter.CmdDelete : TokenWriter.CmdSelect;
                string[] names = null; char[] kinds = null; var rows = new List<object[]>(); int affected;
                lock (DbLock)
                {
                    using var cmd = db.CreateCommand();
                    cmd.CommandText = statement;
                    foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value);
                    using var reader = cmd.ExecuteReader();
                    if (reader.FieldCount > 0)
                    {
                        names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        string[] declared = null;
                        while (reader.Read())
                        {
                            declared ??= names.Select((_, i) => reader.GetDataTypeName(i)).ToArray();
                            var row = new object[names.Length];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        declared ??= names.Select((_, i) => TypeNameOrBlob(reader, i)).ToArray();
                        kinds = declared.Select((d, i) => Kind(d, rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull)))).ToArray();
                    }
                    affected = reader.RecordsAffected;
                }
                if (names != null)
                {
                    tw.ColMetadata(names, kinds);
                    foreach (var row in rows) tw.Row(row, kinds);
                    tw.Done(doneToken, TokenWriter.DoneMore | TokenWriter.DoneCount, TokenWriter.CmdSelect, rows.Count);
                }
                else tw.Done(doneToken, (ushort)(TokenWriter.DoneMore | (curCmd == TokenWriter.CmdSelect ? 0 : TokenWriter.DoneCount)), curCmd, Math.Max(affected, 0));
            }
        }
        catch (Exception e)
        {
            tw.Error(e.Message.Contains("syntax error") ? 102 : 50000, e.Message);
            final = TokenWriter.DoneError;
        }
        if (rpc)
        {
            tw.W.Write((byte)0x79); tw.W.Write(final == 0 ? 0 : -6);   // RETURNSTATUS
            tw.Done(0xFE, final, TokenWriter.CmdExecute, 0);
        }
        else tw.Done(0xFD, final, 0, 0);
    }

    static string TypeNameOrBlob(SqliteDataReader reader, int i)
    {
        try { return reader.GetDataTypeName(i); } catch (InvalidOperationException) { return "BLOB"; }
    }

    /// <summary>The TDS type of a column, from its declared type; expressions without one go by their first value.</summary>
    static char Kind(string declared, object sample)
    {
        string d = declared.ToUpperInvariant();
        if (d == "BLOB" || d == "") return sample switch { long => 'i', double => 'f', byte[] => 'x', _ => 's' };
        if (d.Contains("BIGINT")) return 'I';
        if (d.Contains("INT")) return 'i';
        if (d == "BIT") return 'b';
        if (d.Contains("DATE") || d.Contains("TIME")) return 'd';
        if (d.Contains("BINARY") || d.Contains("IMAGE")) return 'x';
        if (d.Contains("REAL") || d.Contains("FLOA") || d.Contains("DOUB")) return 'f';
        return 's';
    }
}
