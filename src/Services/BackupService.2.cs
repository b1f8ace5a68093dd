/*
 * Writes a data-only SQL script of the live database to a Backups folder under the application
 * directory. CreateBackupAsync runs the process: GetTablesExcludingLogsAsync lists the tables to
 * keep, GenerateBackupScript opens one connection and calls GetTableDataScript for each table to
 * turn its rows into INSERT statements, and the finished text is saved as one timestamped file.
 * Every step uses the connection string read once in the constructor. Errors from reading table
 * data are rethrown up to CreateBackupAsync, which turns any exception into a failed BackupResult.
 */
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Services;


public class BackupService : IBackupService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<BackupService> _logger;
    private readonly string _backupPath;
    private readonly string _connectionString;

    public BackupService(
        IConfiguration configuration,
        ILogger<BackupService> logger)
    {
        _configuration = configuration;
        _logger = logger;
        // A missing liveDb entry is not checked here; it leaves the field null, and the failure
        // only shows once a connection is opened.
        _connectionString = _configuration.GetConnectionString("liveDb")!;
        
        // Backup klasörü - uygulama dizinindeki Backups klasörü
        _backupPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backups");
        
        // Klasör yoksa oluştur
        if (!Directory.Exists(_backupPath))
        {
            Directory.CreateDirectory(_backupPath);
        }
    }

    /// <summary>
    /// Callers never see an exception, because every failure becomes a BackupResult with Success
    /// false. The file is written only after the whole script is built, so a table that fails
    /// leaves no file behind.
    /// </summary>
    public async Task<BackupResult> CreateBackupAsync()
    {
        try
        {
            // The timestamp runs from year down to second in local time, so backup file names sort
            // in creation order.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            var backupFileName = $"velnovel_dash_backup_{timestamp}.sql";
            var backupFilePath = Path.Combine(_backupPath, backupFileName);

            _logger.LogInformation("Backup başlatılıyor: {FileName}", backupFileName);

            // Tablo listesini al (Log tablolarını hariç tut)
            var tables = await GetTablesExcludingLogsAsync();
            
            // GetTablesExcludingLogsAsync logs and swallows its own errors, so an unreachable
            // database also ends up here and is reported as no tables found.
            if (tables == null || tables.Count == 0)
            {
                return new BackupResult
                {
                    Success = false,
                    Message = "Yedeklenecek tablo bulunamadı"
                };
            }

            // Backup dosyasını oluştur
            var backupScript = GenerateBackupScript(tables);
            await File.WriteAllTextAsync(backupFilePath, backupScript);

            // The size is read back from disk after the write, so it counts encoded bytes rather
            // than the characters of the script.
            var fileInfo = new FileInfo(backupFilePath);

            // CreatedAt is a second DateTime.Now reading taken after the write, so it can be later
            // than the timestamp in the file name.
            var result = new BackupResult
            {
                Success = true,
                Message = $"Backup başarıyla oluşturuldu. {tables.Count} tablo yedeklendi.",
                FilePath = backupFilePath,
                FileSizeBytes = fileInfo.Length,
                CreatedAt = DateTime.Now
            };

            _logger.LogInformation("Backup tamamlandı: {FileName} ({Size} bytes)", backupFileName, fileInfo.Length);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Backup oluşturulurken hata oluştu");
            return new BackupResult
            {
                Success = false,
                Message = $"Backup oluşturulurken hata oluştu: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Names holding Log as a word are skipped (AuditLog, LOG_LOG, APP_LOGS), but not names that
    /// merely contain the letters, such as Blog or Catalog.
    /// </summary>
    private async Task<List<string>> GetTablesExcludingLogsAsync()
    {
        var tables = new List<string>();
        
        try
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            // Only base tables in the dbo schema are listed. The case-sensitive collation makes
            // the first filter catch Log only in that exact case. The second filter pads the name
            // with underscores so that a LOG word at the start or end also matches, e.g. LOG_X
            // becomes _LOG_X_. The package and underscore filters follow the database's own
            // collation. Names come back sorted, and that sets the order of tables in the script.
            var sql = @"
                        SELECT TABLE_NAME
                        FROM INFORMATION_SCHEMA.TABLES
                        WHERE TABLE_TYPE = 'BASE TABLE'
                        AND TABLE_SCHEMA = 'dbo'
                        AND TABLE_NAME COLLATE Latin1_General_CS_AS NOT LIKE '%Log%'
                        AND '_' + TABLE_NAME + '_' NOT LIKE '%[_]LOG[_S]%'
                        AND TABLE_NAME NOT LIKE '%package%'
                        ORDER BY TABLE_NAME";

            using var command = new SqlCommand(sql, connection);
            using var reader = await command.ExecuteReaderAsync();
            
            while (await reader.ReadAsync())
            {
                var tableName = reader.GetString(0);
                tables.Add(tableName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Tabloları alırken hata oluştu");
        }
        
        return tables;
    }

    /// <summary>
    /// Builds the whole script in memory on one synchronous connection shared by all tables. Each
    /// table's reader is closed when GetTableDataScript returns, which frees the connection for the
    /// next table's query.
    /// </summary>
    private string GenerateBackupScript(List<string> tables)
    {
        var script = new StringBuilder();
        
        // Header lines start with -- so they are ignored as SQL comments when the script is run.
        script.AppendLine("-- VALNERIA Digital Backup Script");
        script.AppendLine($"-- Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        script.AppendLine($"-- Tables backed up: {tables.Count}");
        script.AppendLine();

        using var connection = new SqlConnection(_connectionString);
        connection.Open();

        foreach (var tableName in tables)
        {
            try
            {
                script.AppendLine($"-- Table: {tableName}");
                
                // Tablo verilerini yedekle
                var tableData = GetTableDataScript(connection, tableName);
                
                // An empty result means no rows and no identity column, and such a table keeps
                // only its -- Table line.
                if (!string.IsNullOrEmpty(tableData))
                {
                    script.AppendLine(tableData);
                }
                
                script.AppendLine();
            }
            catch (Exception ex)
            {
                // A failing table is logged and rethrown, so the backup fails rather than leave
                // the table out or short.
                _logger.LogWarning("Tablo {TableName} işlenirken hata: {Error}", tableName, ex.Message);
                throw;
            }
        }

        return script.ToString();
    }

    /// <summary>
    /// Returns an empty string when the table has no rows and no identity column; a failed read
    /// is logged and rethrown, so no partly read table is returned.
    /// </summary>
    private string? GetTableDataScript(SqlConnection connection, string tableName)
    {
        var script = new StringBuilder();
        
        try
        {
            // Doubling ] keeps a name such as a]b valid inside brackets, as [a]]b].
            var quotedTableName = tableName.Replace("]", "]]");
            using var command = new SqlCommand($"SELECT * FROM [{quotedTableName}]", connection);
            using var reader = command.ExecuteReader();

            var columns = new List<string>();
            // The column order from SELECT * is used both for the column list and for each VALUES
            // list, so every value lines up with its column.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                columns.Add($"[{reader.GetName(i).Replace("]", "]]")}]");
            }

            var columnList = string.Join(", ", columns);

            // Explicit values reach an identity column only with IDENTITY_INSERT on, so the rows of
            // such a table are wrapped in ON and OFF.
            var hasIdentity = reader.GetColumnSchema().Any(c => c.IsIdentity == true);
            if (hasIdentity)
            {
                script.AppendLine($"SET IDENTITY_INSERT [{quotedTableName}] ON;");
            }

            // Each row becomes one statement, e.g. INSERT INTO [T] ([Id], [Name]) VALUES (1,
            // N'x');
            while (reader.Read())
            {
                script.Append($"INSERT INTO [{quotedTableName}] ({columnList}) VALUES (");
                
                var values = new List<string>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var value = reader.GetValue(i);
                    
                    if (value == null || value == DBNull.Value)
                    {
                        values.Add("NULL");
                    }
                    else if (value is string || value is DateTime)
                    {
                        if (value is string)
                        {
                            // The N prefix keeps Unicode text, and single quotes are doubled, so
                            // O'Brien is written as N'O''Brien'.
                            values.Add($"N'{value.ToString()!.Replace("'", "''")}'");
                        }
                        else
                        {
                            // Millisecond precision, so datetime2 ticks finer than 1 ms are cut
                            // off in the script; the invariant culture keeps ':' in the time.
                            values.Add(string.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", value));
                        }
                    }
                    else if (value is bool boolValue)
                    {
                        // Bit columns arrive as bool and are written as 1 or 0.
                        values.Add(boolValue ? "1" : "0");
                    }
                    else if (value is byte[] bytes)
                    {
                        // Binary values are written as hex literals, e.g. 0x0A1B.
                        values.Add("0x" + Convert.ToHexString(bytes));
                    }
                    else if (value is DateTimeOffset)
                    {
                        // Offsets keep their fraction and zone, e.g.
                        // '2024-01-15 10:30:00.0000000 +03:00'.
                        values.Add(string.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fffffff zzz}'", value));
                    }
                    else if (value is Guid || value is TimeSpan)
                    {
                        // uniqueidentifier and time values are quoted, e.g. '12:30:00'.
                        values.Add(string.Format(CultureInfo.InvariantCulture, "'{0}'", value));
                    }
                    else
                    {
                        // Invariant culture keeps "." as the decimal separator on any server
                        // locale.
                        values.Add(Convert.ToString(value, CultureInfo.InvariantCulture)!);
                    }
                }
                
                // The joined values close the statement, so a row holding 1 and x ends as 1,
                // N'x');
                script.AppendLine($"{string.Join(", ", values)});");
            }

            if (hasIdentity)
            {
                // OFF is written only after every row, because SQL Server allows IDENTITY_INSERT
                // on for just one table at a time per session.
                script.AppendLine($"SET IDENTITY_INSERT [{quotedTableName}] OFF;");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Tablo verisi alırken hata ({TableName}): {Error}", tableName, ex.Message);
            throw;
        }

        return script.ToString();
    }
}
