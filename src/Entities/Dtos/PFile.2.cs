/*
 * Carries file types and files between the data-layer FileType and File entities and plain models.
 * It also turns a file model into SQL Server INSERT or DELETE text for a publish package.
 * FileModel copies entity fields in and writes them back onto an existing or a new File, taking
 * FL_TypeID from the last entry of its typeChain. Dates travel as text: the model holds a
 * formatted string, and ParsePackageDate turns it back into a DateTime. Building the INSERT first
 * downloads the linked file and stores the downloader's result as the model's link, so that call
 * changes the model.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Entities.Dtos
{
    public class PFile
    {
        public PFile() { }

        public class FileTypeModel
        {
            public int id { get; set; }
            public int? parentid { get; set; }
            public string name { get; set; }
            public bool? useSlugPath { get; set; }

            public FileTypeModel()
            {

            }
            public FileTypeModel(FileType type)
            {
                id = type.FLT_ID;
                parentid = type.FLT_ParentID;
                name = type.FLT_Name;
                useSlugPath = type.FLT_UseSlugPath;
            }
        }
        public class FileModel
        {
            public int id { get; set; }
            public string name { get; set; }
            public string slug { get; set; }
            public string link { get; set; }
            public string date { get; set; }
            public int status { get; set; }
            public bool isPublishPackage { get; set; } = true;
            /// <summary>
            /// Needs at least one entry before any conversion or script method runs, because each
            /// reads Last().id, and that throws on an empty list or null.
            /// </summary>
            public List<FileTypeModel> typeChain { get; set; }

            public FileModel()
            {
            }

            public FileModel(File file, List<FileTypeModel> typeChain = null)
            {
                id = file.FL_ID;
                name = file.FL_Name;
                slug = file.FL_Slug;
                link = file.FL_Link;
                // Uses the same pattern string as the first exactFormats entry in
                // ParsePackageDate, so a date written here is read back by that entry.
                date = file.FL_Date.ToString("yyyy-MM-dd HH:mm:ss");
                status = file.FL_Status;
                this.typeChain = typeChain;
            }
            /// <summary>
            /// Writes the given model onto the given entity and returns that same entity; the
            /// instance it is called on plays no part.
            /// </summary>
            public File FileModelToFL_FILE(File file, FileModel model)
            {
                file.FL_ID = model.id;
                file.FL_Name = model.name;
                file.FL_Slug = model.slug;
                file.FL_Link = model.link;

                // Read as ParsePackageDate reads it; what that can't read goes to DateTime.Parse,
                // which uses the current culture and throws on text it cannot read.
                if (!string.IsNullOrEmpty(model.date))
                {
                    file.FL_Date = ParsePackageDate(model.date) ?? DateTime.Parse(model.date);
                }

                file.FL_Status = model.status;
                // The last typeChain entry becomes the type id. An empty or null chain throws
                // here, after the other fields have already been written.
                file.FL_TypeID = model.typeChain.Last().id;
                return file;
            }
            public File NewFL_FILEFromFileModel(FileModel model)
            {
                File file = new File();
                file.FL_ID = model.id;
                file.FL_Name = model.name;
                file.FL_Slug = model.slug;
                file.FL_Link = model.link;

                if (!string.IsNullOrEmpty(model.date))
                {
                    file.FL_Date = ParsePackageDate(model.date) ?? DateTime.Parse(model.date);
                }

                file.FL_Status = model.status;
                file.FL_TypeID = model.typeChain.Last().id;
                return file;
            }
            public static string InsertScriptFromFileModel(FileModel file, BaseConfig _config, ProxyConfig _proxy)
            {
                if (file != null && !string.IsNullOrEmpty(file.link))
                {
                    // Blocks until the download finishes and keeps its returned value as the link,
                    // so the INSERT carries that value rather than the incoming one.
                    file.link = FileDownloader.FileDownloadForPublishAsync(file.link, _config, _proxy).GetAwaiter().GetResult();
                }

                // An empty or unreadable date falls back to the current local time, so the date
                // column is always filled.
                DateTime date = ParsePackageDate(file.date) ?? DateTime.Now;
                // The invariant culture keeps digits and separators fixed, and SQL Server style
                // 120 reads this yyyy-mm-dd hh:mi:ss 24-hour layout regardless of the server's
                // language setting.
                string dbDate = "CONVERT(DateTime, N'" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "', 120)";

                // Each text column becomes NULL when null or empty, otherwise an N'...' literal
                // with its quotes doubled, so it's becomes N'it''s'; id, type id and status go in
                // as bare numbers.
                return $"INSERT INTO [dbo].[FL_FILE] " +
                                    $"([FL_ID], " +
                                    $"[FL_Name], " +
                                    $"[FL_Slug], " +
                                    $"[FL_Link], " +
                                    $"[FL_TypeID], " +
                                    $"[FL_Date], " +
                                    $"[FL_Status])" +
                              $"VALUES " +
                                    $"({file.id}, " +
                                    $"{(!string.IsNullOrEmpty(file.name) ? "N'" + file.name.Replace("'", "''") + "'" : "NULL")}," +
                                    $"{(!string.IsNullOrEmpty(file.slug) ? "N'" + file.slug.Replace("'", "''") + "'" : "NULL")}," +
                                    $"{(!string.IsNullOrEmpty(file.link) ? "N'" + file.link.Replace("'", "''") + "'" : "NULL")}," +
                                    $"{file.typeChain.Last().id}," +
                                    $"{dbDate}, " +
                                    $"{file.status});";
            }

            public static DateTime? ParsePackageDate(string value)
            {
                if (string.IsNullOrWhiteSpace(value))
                    return null;

                // Narrow and ordinary no-break spaces, which formatted dates can contain, become
                // plain spaces so the patterns below can match.
                string normalized = value
                    .Replace('\u202F', ' ')
                    .Replace('\u00A0', ' ')
                    .Trim();

                // These are tried before any culture-based parsing. TryParseExact takes the first
                // listed pattern that fits, so when day and month are both 12 or less, month-first
                // M/d/yyyy wins over d/M/yyyy.
                string[] exactFormats =
                {
                    "yyyy-MM-dd HH:mm:ss",
                    "M/d/yyyy h:mm:ss tt",
                    "d.M.yyyy HH:mm:ss",
                    "M/d/yyyy HH:mm:ss",
                    "d/M/yyyy HH:mm:ss",
                    "yyyyMMdd",
                    "d-M-yyyy HH:mm:ss"
                };

                if (DateTime.TryParseExact(
                    normalized,
                    exactFormats,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var exactDate))
                {
                    return exactDate;
                }

                // A looser fallback, tried in order with the first success winning: invariant,
                // then Turkish (day-first, dot-separated), then US.
                CultureInfo[] cultures =
                {
                    CultureInfo.InvariantCulture,
                    new CultureInfo("tr-TR"),
                    new CultureInfo("en-US")
                };

                foreach (var culture in cultures)
                {
                    if (DateTime.TryParse(normalized, culture, DateTimeStyles.None, out var parsedDate))
                    {
                        return parsedDate;
                    }
                }

                return null;
            }
            /// <summary>
            /// A null id gives an empty string instead of a statement.
            /// </summary>
            public static string DeleteScriptFromFL_FILE(int? id)
            {
                string query = "";
                if (id != null)
                {
                    query = $"DELETE FROM [dbo].[FL_FILE] WHERE [FL_ID] = {id};";
                }
                return query;
            }
        }
    }
}
