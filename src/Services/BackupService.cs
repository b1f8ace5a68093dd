/*
 * Writes a SQL script of INSERT statements for the data in the dbo base tables of the configured
 * database into a Backups folder beside the application. CreateBackupAsync first lists table
 * names, skipping those that match log or package patterns. GenerateBackupScript then opens one
 * connection and asks GetTableDataScript for each table's rows in turn. A failed listing yields no
 * tables and a failed result, and a failed table is logged and fails the whole backup, so no short
 * script is written. The script carries data only, no schema.
 */
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.BLL.Services;

/// <summary>
/// Outcome of one backup run; FilePath, FileSizeBytes and CreatedAt are set only on success.
/// </summary>
public class BackupResult
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public string? FilePath { get; set; }
    public long FileSizeBytes { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class BackupService : IBackupService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<BackupService> _logger;
    private readonly string _backupPath;
    private readonly string _connectionString;

    public BackupService(IConfiguration configuration, ILogger<BackupService> logger)
    {
        _configuration = configuration;
        _logger = logger;
        // A missing liveDb connection string becomes an empty string, so the failure surfaces when
        // a connection is opened, not at construction.
        _connectionString = _configuration.GetConnectionString("liveDb") ?? string.Empty;
        // The folder is created once here, so CreateBackupAsync can write without checking for it.
        _backupPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backups");

        if (!Directory.Exists(_backupPath))
        {
            Directory.CreateDirectory(_backupPath);
        }
    }
    public async Task<BackupResult> CreateBackupAsync()
    {
        try
        {
            // Local time to the second, so two backups started in the same second share a file
            // name and the later write replaces the earlier file.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            string backupFileName = $"velnovel_dash_backup_{timestamp}.sql";
            string backupFilePath = Path.Combine(_backupPath, backupFileName);

            _logger.LogInformation("Backup başlatılıyor: {BackupFileName}", backupFileName);

            List<string> tables = await GetTablesExcludingLogsAsync();
            // An empty list also covers a failed table query, because GetTablesExcludingLogsAsync
            // logs and swallows its own errors.
            if (tables == null || tables.Count == 0)
            {
                return new BackupResult
                {
                    Success = false,
                    Message = "Yedeklenecek tablo bulunamadı"
                };
            }

            // The whole script is built in memory before writing, and the size is then read back
            // from the file on disk.
            string backupScript = GenerateBackupScript(tables);
            await File.WriteAllTextAsync(backupFilePath, backupScript);

            var fileInfo = new FileInfo(backupFilePath);

            var result = new BackupResult
            {
                Success = true,
                Message = $"Backup başarıyla oluşturuldu. {tables.Count} tablo yedeklendi.",
                FilePath = backupFilePath,
                FileSizeBytes = fileInfo.Length,
                CreatedAt = DateTime.Now
            };

            _logger.LogInformation(
                "Backup tamamlandı: {BackupFileName} ({FileSize} bytes)",
                backupFileName,
                fileInfo.Length);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Backup oluşturulurken hata oluştu");
            return new BackupResult
            {
                Success = false,
                Message = "Backup oluşturulurken hata oluştu: " + ex.Message
            };
        }
    }

    /// <summary>
    /// Backup'tan hariç tutulacak tabloları çıkaran (Log, Logs içeren tablolar)
    /// </summary>
    private async Task<List<string>> GetTablesExcludingLogsAsync()
    {
        List<string> tables = new();

        try
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync();

                // Only base tables in the dbo schema, sorted by name; views are excluded, as are
                // names holding Log as a word (AuditLog, LOG_LOG, APP_LOGS) or package; Blog and
                // Catalog stay in.
                string query = @"
                        SELECT TABLE_NAME
                        FROM INFORMATION_SCHEMA.TABLES
                        WHERE TABLE_TYPE = 'BASE TABLE'
                        AND TABLE_SCHEMA = 'dbo'
                        AND TABLE_NAME COLLATE Latin1_General_CS_AS NOT LIKE '%Log%'
                        AND '_' + TABLE_NAME + '_' NOT LIKE '%[_]LOG[_S]%'
                        AND TABLE_NAME NOT LIKE '%package%'
                        ORDER BY TABLE_NAME";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            tables.Add(reader.GetString(0));
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged and the names read so far are returned, possibly none.
            _logger.LogError(ex, "Tabloları alırken hata oluştu");
        }

        return tables;
    }

    /// <summary>
    /// Tabloları INSERT INTO script'leri oluşturulur (özel karakterler escape edilir)
    /// </summary>
    private string GenerateBackupScript(List<string> tables)
    {
        StringBuilder script = new StringBuilder();

        script.AppendLine("-- VALNERIA Digital Backup Script");
        script.AppendLine($"-- Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        script.AppendLine($"-- Tables backed up: {tables.Count}");
        script.AppendLine();

        using (SqlConnection connection = new SqlConnection(_connectionString))
        {
            // One connection serves every table; each table's reader is disposed before the next
            // query runs on the same connection.
            connection.Open();

            foreach (string tableName in tables)
            {
                // A failure on one table is logged as a warning and rethrown, so the backup fails
                // rather than leave the table out or short.
                try
                {
                    script.AppendLine($"-- Table: {tableName}");

                    string tableData = GetTableDataScript(connection, tableName);
                    if (!string.IsNullOrEmpty(tableData))
                    {
                        script.AppendLine(tableData);
                    }

                    script.AppendLine();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Tablo " + tableName + " işlenirken hata: " + ex.Message);
                    throw;
                }
            }
        }

        return script.ToString();
    }

    /// <summary>
    /// Belirli bir tablo için INSERT script'ini alır
    /// </summary>
    private string GetTableDataScript(SqlConnection connection, string tableName)
    {
        StringBuilder tableScript = new StringBuilder();

        // The name is concatenated into the query below, so only 1 to 128 letters, digits and
        // underscores pass; anything else is skipped with a warning and adds no rows.
        if (tableName == null || !SafeTableName.IsMatch(tableName))
        {
            _logger.LogWarning("Yedekte atlanan tablo: adı beklenen biçimde değil.");
            return string.Empty;
        }

        try
        {
            string query = "SELECT * FROM [" + tableName + "]";

            using (SqlCommand command = new SqlCommand(query, connection))
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    List<string> columns = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        columns.Add("[" + reader.GetName(i) + "]");
                    }
                    string columnList = string.Join(", ", columns);

                    // Explicit values reach an identity column only with IDENTITY_INSERT on, so the
                    // rows of such a table are wrapped in ON and OFF.
                    bool hasIdentity = reader.GetColumnSchema().Any(c => c.IsIdentity == true);
                    if (hasIdentity)
                    {
                        tableScript.AppendLine($"SET IDENTITY_INSERT [{tableName}] ON;");
                    }

                    // Each row becomes one INSERT line repeating the full column list, so an empty
                    // table contributes only its header comment and any IDENTITY_INSERT lines.
                    while (reader.Read())
                    {
                        tableScript.Append($"INSERT INTO [{tableName}] ({columnList}) VALUES (");

                        List<string> values = new List<string>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.GetValue(i);
                            if (value == null || value == DBNull.Value)
                            {
                                values.Add("NULL");
                            }
                            else if (value is string)
                            {
                                // Strings become Unicode literals with single quotes doubled, e.g.
                                // O'Brien becomes N'O''Brien'.
                                values.Add("N'" + value.ToString()!.Replace("'", "''") + "'");
                            }
                            else if (value is DateTime)
                            {
                                // Dates keep millisecond precision; ticks below a millisecond are
                                // dropped. The invariant culture keeps ':' between the time parts.
                                values.Add(string.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", value));
                            }
                            else if (value is bool)
                            {
                                // Booleans are written as 1 or 0 for bit columns.
                                values.Add((bool)value ? "1" : "0");
                            }
                            else if (value is byte[])
                            {
                                // Binary values are written as hex literals, e.g. 0x0A1B.
                                values.Add("0x" + Convert.ToHexString((byte[])value));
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
                                // Every other type, such as numbers, is written as its invariant
                                // text without quotes, so a decimal keeps its '.' on any culture.
                                values.Add(Convert.ToString(value, CultureInfo.InvariantCulture)!);
                            }
                        }

                        tableScript.AppendLine($"{string.Join(", ", values)});");
                    }

                    if (hasIdentity)
                    {
                        tableScript.AppendLine($"SET IDENTITY_INSERT [{tableName}] OFF;");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The error is rethrown, so a table cut short fails the backup instead of being
            // written short.
            _logger.LogWarning("Tablo verisi alırken hata (" + tableName + "): " + ex.Message);
            throw;
        }

        return tableScript.ToString();
    }

    /// <summary>
    /// \z anchors at the true end, so a trailing newline fails the match where $ would let it
    /// through.
    /// </summary>
    private static readonly Regex SafeTableName =
        new Regex(@"^[A-Za-z0-9_]{1,128}\z", RegexOptions.CultureInvariant);
}
