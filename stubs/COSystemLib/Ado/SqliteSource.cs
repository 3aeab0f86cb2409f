// Stand-in for the maker's COSystemLib framework (COSystemLib.Ado): in place of SQL Server, it runs the
// T-SQL that MessageLib sends on SQLite (Mono.Data.Sqlite), rewriting only what that SQL needs.
// The connection string is the host program's connectionStrings entry "DataSource".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace COSystemLib.Ado
{
    public class SqliteSource : IDisposable
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Multiline;
        private const string Parenthesized = @"\((?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!))\)";
        private static readonly Regex IfExists = new Regex(@"\bif\s+(?<not>not\s+)?exists\s*(?<query>" + Parenthesized +
            @")\s*begin\b(?<then>.*?)\bend\b(\s*else\s*begin\b(?<else>.*?)\bend\b)?", Options | RegexOptions.Singleline);

        // The host program's config file (web.config under ASP.NET, App.config elsewhere), read as a file:
        // without a web host, System.Web's own reading of it fails.
        private static readonly string ConnectionString = ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
            ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["DataSource"].ConnectionString;

        private readonly SqliteConnection Connection;
        private readonly SqliteCommand Command;
        private readonly List<string> Literals = new List<string>();
        private readonly List<string> Variables = new List<string>();

        public SqliteSource(ParameterList Param)
        {
            Connection = new SqliteConnection(ConnectionString);
            Connection.Open();
            Command = Connection.CreateCommand();
            if (Param != null)
                foreach (SqlParameter Item in Param.Items)
                    Command.Parameters.Add(new SqliteParameter(Item.ParameterName, Item.Value));
        }

        public void Fill(string Sql, DataTable Dt)
        {
            Command.CommandText = Statement(Rewrite(Mask(Sql)));
            using (SqliteDataAdapter Adapter = new SqliteDataAdapter(Command))
                Adapter.Fill(Dt);
        }

        /// <returns>the count of rows changed</returns>
        public int Execute(string Sql)
        {
            long Before = TotalChanges();
            Run(Rewrite(Mask(Sql)));
            return (int)(TotalChanges() - Before);
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        private long TotalChanges()
        {
            using (SqliteCommand Changes = new SqliteCommand("select total_changes()", Connection))
                return (long)Changes.ExecuteScalar();
        }

        // IF [NOT] EXISTS(q) BEGIN ... END [ELSE BEGIN ... END]: asks SQLite whether q has a row, runs the chosen block.
        private void Run(string Sql)
        {
            Match If = IfExists.Match(Sql);
            string Before = If.Success ? Sql.Substring(0, If.Index) : Sql;
            foreach (string Part in Before.Split(';'))
            {
                Command.CommandText = Statement(Part);
                if (Command.CommandText.Length > 0)
                    Command.ExecuteNonQuery();
            }
            if (!If.Success)
                return;
            Command.CommandText = "select exists" + Unmask(If.Groups["query"].Value);
            bool Found = (long)Command.ExecuteScalar() == 1;
            Run(Found != If.Groups["not"].Success ? If.Groups["then"].Value : If.Groups["else"].Value);
            Run(Sql.Substring(If.Index + If.Length));
        }

        // One statement: declare @X and set @X = SCOPE_IDENTITY() are dropped, @X is then the last insert's id;
        // select top N ... becomes select ... limit N.
        private string Statement(string Sql)
        {
            Sql = Sql.Trim();
            Match Declare = Regex.Match(Sql, @"^declare\s+(@\w+)", Options);
            if (Declare.Success)
                Variables.Add(Declare.Groups[1].Value);
            if (Declare.Success || Regex.IsMatch(Sql, @"^set\s+@\w+\s*=\s*scope_identity\(\)", Options))
                return string.Empty;
            foreach (string Variable in Variables)
                Sql = Regex.Replace(Sql, Variable + @"\b", "last_insert_rowid()", Options);
            Match Top = Regex.Match(Sql, @"^select\s+top\s+(\d+)\s+", Options);
            if (Top.Success)
                Sql = "select " + Sql.Substring(Top.Length) + " limit " + Top.Groups[1].Value;
            return Unmask(Sql);
        }

        private static string Rewrite(string Sql)
        {
            Sql = Regex.Replace(Sql, @"(with\s*)?\(nolock\)", " ", Options);
            Sql = Regex.Replace(Sql, @"\bgetdate\(\)", "datetime('now','localtime')", Options);
            Sql = Regex.Replace(Sql, @"\bisnull\s*\(", "ifnull(", Options);
            Sql = Regex.Replace(Sql, @"\blen\s*\(", "length(", Options);
            Sql = Calls(Sql, "convert", ConvertCall);
            Sql = Calls(Sql, "datediff", Args => "cast(julianday(date(" + Args[2] + ")) - julianday(date(" + Args[1] + ")) as integer)");
            Sql = Regex.Replace(Sql, @"(exists\s*\(\s*select\s+)top\s+\d+\s+", "$1", Options);
            Sql = Regex.Replace(Sql, @"\s\+\s", " || ");
            Sql = Regex.Replace(Sql, @"\b(begin|commit)\s+tran\b", "$1 transaction", Options);
            Sql = Regex.Replace(Sql, @"\w+\s+identity\s*\(1,\s*1\)\s+primary\s+key", "integer primary key autoincrement", Options);
            return Regex.Replace(Sql, @"^(?=\s*(insert|update|delete|declare|set\s+@|begin\s+transaction|commit\s+transaction)\b)", ";", Options);
        }

        // convert(varchar(N), X, 120), convert(varchar[(N)], X) and convert(decimal(P,S), X)
        private static string ConvertCall(string[] Args)
        {
            Match Decimal = Regex.Match(Args[0], @"^decimal\s*\(\s*\d+\s*,\s*(\d+)\s*\)", Options);
            if (Decimal.Success)
                return "round(" + Args[1] + ", " + Decimal.Groups[1].Value + ")";
            Match Length = Regex.Match(Args[0], @"\((\d+)\)");
            if (Args.Length == 3 && Args[2] == "120" && Length.Success)
                return "substr(" + Args[1] + ", 1, " + Length.Groups[1].Value + ")";
            return "cast(" + Args[1] + " as text)";
        }

        // Rewrites each call Name(args), the innermost first.
        private static string Calls(string Sql, string Name, Func<string[], string> Replace)
        {
            Regex Call = new Regex(@"\b" + Name + @"\s*\(", Options | RegexOptions.RightToLeft);
            for (Match M = Call.Match(Sql); M.Success; M = Call.Match(Sql, M.Index))
            {
                List<string> Args = new List<string>();
                int Depth = 0, Start = M.Index + M.Length, I = Start;
                for (; Depth >= 0; I++)
                {
                    Depth += Sql[I] == '(' ? 1 : Sql[I] == ')' ? -1 : 0;
                    if (Depth < 0 || (Depth == 0 && Sql[I] == ','))
                    {
                        Args.Add(Sql.Substring(Start, I - Start).Trim());
                        Start = I + 1;
                    }
                }
                Sql = Sql.Substring(0, M.Index) + Replace(Args.ToArray()) + Sql.Substring(I);
            }
            return Sql;
        }

        // The text inside quotes is set aside, so that no rewrite touches it.
        private string Mask(string Sql)
        {
            return Regex.Replace(Sql, "'(?:[^']|'')*'", Literal =>
            {
                Literals.Add(Literal.Value);
                return "\u0001" + (Literals.Count - 1) + "\u0002";
            });
        }

        private string Unmask(string Sql)
        {
            return Regex.Replace(Sql, "\u0001(\\d+)\u0002", Index => Literals[int.Parse(Index.Groups[1].Value)]);
        }
    }
}
