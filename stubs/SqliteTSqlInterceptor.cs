// Stand-in for SQL Server: with DatabaseProvider "Sqlite", DashboardContext runs on SQLite, and this
// interceptor rewrites the T-SQL that the project's given SQL sends (publish scripts, rollback
// inserts) so that SQLite runs it. The given SQL itself stays as it is.
using Microsoft.EntityFrameworkCore.Diagnostics;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Dashboard.Backend.DAL.Data.Services
{
    internal sealed class SqliteTSqlInterceptor : DbCommandInterceptor
    {
        // A string literal, so that parentheses and commas inside it are skipped over.
        private const string Literal = @"'(?:''|[^'])*'";

        // SQLite takes explicit values for its INTEGER PRIMARY KEY columns as they are.
        private static readonly Regex IdentityInsert = new(@"SET\s+IDENTITY_INSERT\s+[^\s;]+\s+(?:ON|OFF)\s*;?", RegexOptions.IgnoreCase);
        private static readonly Regex DboPrefix = new(@"\[dbo\]\.|\bdbo\.", RegexOptions.IgnoreCase);
        // SQLite would turn a date string into a number; the string is kept as the stored text.
        private static readonly Regex ConvertDateTime = new(@"CONVERT\(\s*DateTime\s*,\s*((?:" + Literal + @"|[^(),'])+?)\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex CastDateTime = new(@"CAST\(\s*((?:" + Literal + @"|[^()'])+?)\s+AS\s+DateTime\s*\)", RegexOptions.IgnoreCase);
        // N'...' becomes '...'; whole literals are matched so an N' inside one is left alone.
        private static readonly Regex UnicodeLiteral = new(@"(?<!\w)N?(" + Literal + ")");

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            Rewrite(command);
            return result;
        }

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
        {
            Rewrite(command);
            return ValueTask.FromResult(result);
        }

        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        {
            Rewrite(command);
            return result;
        }

        public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
        {
            Rewrite(command);
            return ValueTask.FromResult(result);
        }

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            Rewrite(command);
            return result;
        }

        public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default)
        {
            Rewrite(command);
            return ValueTask.FromResult(result);
        }

        private static void Rewrite(DbCommand command)
        {
            var sql = IdentityInsert.Replace(command.CommandText, "");
            sql = DboPrefix.Replace(sql, "");
            sql = ConvertDateTime.Replace(sql, "$1");
            sql = CastDateTime.Replace(sql, "$1");
            sql = UnicodeLiteral.Replace(sql, "$1");
            // A statement that was only SET IDENTITY_INSERT still has to run as something.
            command.CommandText = string.IsNullOrWhiteSpace(sql) ? "SELECT 1;" : sql;
        }
    }
}
