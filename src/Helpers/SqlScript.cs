using System.Collections.Frozen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dashboard.Backend.BLL.Helpers;

/// <summary>
/// Çok ifadeli migration/seed betikleri için yapısal, ifade-başına-ayrı-parametreli
/// SQL kuramı.
///
/// <para>
/// Bu yapı, her ifadeyi bağımsız bir <see cref="FormattableString"/> olarak tutar. İfade
/// gerekirse tek tek çalıştırılabilir.
/// </para>
/// </summary>
public sealed class SqlScript
{
    /// <summary>
    /// Statements keep insertion order, each with its own arguments.
    /// </summary>
    private readonly List<FormattableString> _statements = new();

    /// <summary>
    /// Bilinen IDENTITY_INSERT tabloları.
    /// </summary>
    private static readonly HashSet<string> IdentityInsertTables = new(StringComparer.Ordinal)
    {
        "[dbo].[MNU_MENU]",
        "[dbo].[SET_SETTING]",
        "[dbo].[FL_FILE]",
        "[dbo].[FLT_FILETYPE]",
        "[dbo].[PGT_PAGE_TYPE]",
        "[dbo].[PAG_PAGE]",
        "[dbo].[COM_COMPONENT]",
        "[dbo].[PCOM_PAGE_COMPONENT]",
        "[dbo].[CON_CONTAINER]",
    };

    public bool IsEmpty => _statements.Count == 0;

    /// <summary>
    /// A read-only view of the live list, so later Add calls show through it.
    /// </summary>
    public IReadOnlyList<FormattableString> Statements => _statements;

    /// <summary>
    /// Null is ignored; returning this allows chained calls.
    /// </summary>
    public SqlScript Add(FormattableString statement)
    {
        if (statement is not null)
        {
            _statements.Add(statement);
        }

        return this;
    }

    public SqlScript Add(SqlScript other)
    {
        if (other is not null)
        {
            // Copies the other script's statements as they are now; later additions to it are not
            // seen.
            _statements.AddRange(other._statements);
        }

        return this;
    }

    /// <summary>
    /// Bilinen tablolar yalnızca tam ad ile (büyük/küçük harf duyarlı) eşleşir;
    /// böylece "[dbo].[MNU_MENU]" ile "[DBO].[mnu_menu]" karışıklığı önlenmiştir.
    /// </summary>
    public SqlScript AddWithIdentityInsert(string table, SqlScript inserts)
    {
        // With nothing to insert, the table name is not checked and nothing is added.
        if (inserts is null || inserts.IsEmpty)
        {
            return this;
        }

        // The name is concatenated into SQL text, so only these exact names, with matching case,
        // are accepted.
        if (!IdentityInsertTables.Contains(table))
        {
            throw new ArgumentException($"IDENTITY_INSERT için izin verilmeyen tablo: {table}", nameof(table));
        }

        // ON and OFF wrap the inserts so that identity insert is not left on, because SQL Server
        // allows it for only one table per session.
        _statements.Add(FormattableStringFactory.Create("SET IDENTITY_INSERT " + table + " ON;"));
        _statements.AddRange(inserts._statements);
        _statements.Add(FormattableStringFactory.Create("SET IDENTITY_INSERT " + table + " OFF;"));
        return this;
    }

    public static SqlScript From(FormattableString statement)
    {
        return new SqlScript().Add(statement);
    }

    /// <summary>
    /// Çift tek tırnakları (<c>''</c>) tek tırnağa (<c>'</c>) çevirir.
    /// </summary>
    public static string? Unescape(string? value)
    {
        // "O''Brien" becomes "O'Brien"; null stays null.
        return value?.Replace("''", "'");
    }

    public static string? TextOrNull(string? value)
    {
        // Only the empty string maps to null; whitespace is kept.
        return string.IsNullOrEmpty(value) ? null : value;
    }

    public override string ToString()
    {
        // Joins the raw format strings with spaces; arguments are not substituted, so placeholders
        // such as "{0}" appear as they are.
        return string.Join(" ", _statements.Select(s => s.Format));
    }
}
