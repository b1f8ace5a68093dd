/*
 * Converts file entities to and from string-based FileModel DTOs, and builds the SQL statements
 * that insert or delete FL_FILE rows in a publish package. A FileModel holds its type as a chain
 * of FileTypeModel entries, and the entity mappers and the insert script all take the chain's last
 * element as FL_TypeID. Dates travel as text. The entity constructor writes them as "yyyy-MM-dd
 * HH:mm:ss", and ParsePackageDate reads that layout and several others back for the mappers and
 * the insert script.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Entity;
using System.Globalization;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Entities.Dtos
{
    /// <summary>
    /// Has no state of its own; it only groups the nested FileTypeModel and FileModel types.
    /// </summary>
    public class PFile
    {
        public PFile()
        {

        }

        /// <summary>
        /// One level of a file type hierarchy; parentid links it to the level above.
        /// </summary>
        public class FileTypeModel
        {
            public int id
            {
                get; set;
            }
            public int? parentid
            {
                get; set;
            }
            public string name
            {
                get; set;
            }
            public bool? useSlugPath
            {
                get; set;
            }

            public FileTypeModel()
            {

            }

            /// <summary>
            /// Copies the four columns straight across, so a null FLT_ParentID or FLT_UseSlugPath
            /// stays null here.
            /// </summary>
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
            public int id
            {
                get; set;
            }
            public string name
            {
                get; set;
            }
            public string slug
            {
                get; set;
            }
            public string link
            {
                get; set;
            }
            public string date
            {
                get; set;
            }
            public int status
            {
                get; set;
            }
            /// <summary>
            /// Neither constructor sets this, so every model starts with true, including ones built
            /// from an entity.
            /// </summary>
            public bool isPublishPackage { get; set; } = true;
            /// <summary>
            /// Read with Last() by the entity mappers and the insert script, so the file's own type
            /// must be the final entry.
            /// </summary>
            public List<FileTypeModel> typeChain
            {
                get; set;
            }

            public FileModel()
            {

            }

            /// <summary>
            /// When typeChain is omitted it stays null, and the chain must be set before this model
            /// goes back through the mapping or insert methods. The date format has no culture
            /// argument, so ':' is the current culture's time separator, unlike the invariant
            /// formatting in InsertScriptFromFileModel.
            /// </summary>
            public FileModel(File file, List<FileTypeModel>? typeChain = null)
            {
                id = file.FL_ID;
                name = file.FL_Name;
                slug = file.FL_Slug;
                link = file.FL_Link;
                date = file.FL_Date.ToString("yyyy-MM-dd HH:mm:ss");
                status = file.FL_Status;
                this.typeChain = typeChain;
            }

            /// <summary>
            /// Overwrites every mapped field of the given entity, including its id. An empty date
            /// keeps the entity's current FL_Date. The date is read as ParsePackageDate reads it;
            /// only what that can't read goes to DateTime.Parse in the current culture.
            /// </summary>
            public File FileModelToFL_FILE(File file, FileModel model)
            {
                file.FL_ID = model.id;
                file.FL_Name = model.name;
                file.FL_Slug = model.slug;
                file.FL_Link = model.link;
                if (!string.IsNullOrEmpty(model.date))
                {
                    file.FL_Date = ParsePackageDate(model.date) ?? DateTime.Parse(model.date);
                }
                file.FL_Status = model.status;
                // Last() throws InvalidOperationException on an empty chain, after the other
                // fields have already been written to the entity.
                file.FL_TypeID = model.typeChain.Last().id;

                return file;
            }

            /// <summary>
            /// Builds a new entity from the model, copying the id as given rather than leaving it
            /// for the database to assign.
            /// </summary>
            public File? NewFL_FILEFromFileModel(FileModel model)
            {
                File file = new()
                {
                    FL_ID = model.id,
                    FL_Name = model.name,
                    FL_Slug = model.slug,
                    FL_Link = model.link,
                };

                // With no existing entity to keep a date from, an empty date leaves FL_Date at the
                // value a new File starts with.
                if (!string.IsNullOrEmpty(model.date))
                {
                    // ParsePackageDate returns null for text it cannot read, and DateTime.Parse
                    // then throws FormatException instead of storing a guess.
                    file.FL_Date = ParsePackageDate(model.date) ?? DateTime.Parse(model.date);
                }

                file.FL_Status = model.status;
                file.FL_TypeID = model.typeChain.Last().id;

                return file;
            }

            /// <summary>
            /// Replaces file.link on the caller's model with the value returned by FileDownloader,
            /// blocking the thread until the async download finishes.
            /// </summary>
            public static SqlScript InsertScriptFromFileModel(FileModel file, BaseConfig? _config, ProxySetting? _proxy, RemoteServerSettings? _servers)
            {
                if (file is not null && !string.IsNullOrEmpty(file.link))
                {
                    file.link = FileDownloader.FileDownloadForPublishAsync(file.link, _config, _proxy, _servers).GetAwaiter().GetResult();
                }

                // An empty or unreadable date falls back to the current local time, so unlike the
                // entity mappers this method never throws on a bad date.
                var parsedDate = ParsePackageDate(file.date);
                var packageDate = parsedDate.HasValue ? parsedDate.GetValueOrDefault() : DateTime.Now;
                // The invariant culture fixes '-' and ':' as separators, matching the yyyy-mm-dd
                // hh:mi:ss layout that CONVERT style 120 expects.
                var flDate = packageDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                // Numeric columns are interpolated directly, while text columns go through
                // SqlScript.TextOrNull.
                return SqlScript.From(
                        @$"INSERT INTO [dbo].[FL_FILE] ([FL_ID], [FL_Name], [FL_Slug], [FL_Link], [FL_TypeID], [FL_Date], [FL_Status])
                    VALUES ({file.id}, {SqlScript.TextOrNull(file.name)}, {SqlScript.TextOrNull(file.slug)},
                    {SqlScript.TextOrNull(file.link)}, {file.typeChain.Last().id}, CONVERT(DateTime, {flDate}, 120), {file.status});");
            }

            /// <summary>
            /// Returns the first successful reading from an ordered list of attempts, or null when
            /// the input is blank or none of them works.
            /// </summary>
            public static DateTime? ParsePackageDate(string value)
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return null;
                }

                // Turns the narrow and ordinary no-break spaces, which some culture formatters put
                // before AM/PM, into plain spaces so the "tt" formats can match.
                var normalized = value.Replace('\u202F', ' ').Replace('\u00A0', ' ').Trim();
                // TryParseExact tries these formats in order. For text whose first two numbers are
                // both 12 or below, "M/d/yyyy HH:mm:ss" comes before "d/M/yyyy HH:mm:ss", so the
                // first number becomes the month. "yyyyMMdd" yields midnight.
                string[] formats = [
                    "yyyy-MM-dd HH:mm:ss",
                    "M/d/yyyy h:mm:ss tt",
                    "d.M.yyyy HH:mm:ss",
                    "M/d/yyyy HH:mm:ss",
                    "d/M/yyyy HH:mm:ss",
                    "yyyyMMdd",
                    "d-M-yyyy HH:mm:ss"
                ];

                if (DateTime.TryParseExact(normalized, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var exactDate))
                {
                    return exactDate;
                }

                // The looser culture-aware parsing runs only after every exact format fails.
                // Cultures are tried invariant first, then Turkish, then US English, and the first
                // success wins.
                var cultures = new[]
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
            /// A null id yields a script with no statement added, so nothing is deleted.
            /// </summary>
            public static SqlScript DeleteScriptFromFL_FILE(int? id)
            {
                SqlScript sqlScript = new();

                if (id.HasValue)
                {
                    sqlScript.Add(@$"DELETE FROM [dbo].[FL_FILE] WHERE [FL_ID] = {id};");
                }

                return sqlScript;
            }
        }
    }
}
