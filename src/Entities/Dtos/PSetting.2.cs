/*
 * Converts setting entities to a model with SQL-ready quoting and back again, and builds INSERT
 * and DELETE text for SET_SETTING. The entity constructor doubles single quotes in name and value.
 * The two entity-building methods undo that doubling, and the insert script relies on it already
 * being done.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.DAL.Entity;
using System;
using System.Linq;

namespace Entities.Dtos
{
    public class PSetting
    {
        public PSetting()
        {
        }

        public class SettingModel
        {
            public int id { get; set; }
            public int type { get; set; }
            public int status { get; set; }
            public string name { get; set; }
            public string value { get; set; }

            public SettingModel()
            {

            }

            /// <summary>
            /// Quotes are doubled here so that InsertScriptFromSettingModel can place name and
            /// value directly inside N'...' literals.
            /// </summary>
            public SettingModel(Setting set)
            {
                this.id = set.SET_ID;
                this.type = set.SET_Type;
                this.status = set.SET_Status;
                this.name = set.SET_Name;

                if (!string.IsNullOrEmpty(this.name))
                {
                    if (this.name.Contains("'"))
                    {
                        this.name = this.name.Replace("'", "''");
                    }
                }

                this.value = set.SET_Value;

                if (!string.IsNullOrEmpty(this.value))
                {
                    if (this.value.Contains("'"))
                    {
                        this.value = this.value.Replace("'", "''");
                    }
                }
            }

            /// <summary>
            /// Fills the supplied entity and returns it, undoing the quote doubling: it''s becomes
            /// it's again.
            /// </summary>
            public Setting SettingModelToSET_SETTING(Setting set, SettingModel model)
            {
                set.SET_ID = model.id;
                set.SET_Type = model.type;
                set.SET_Status = model.status;
                set.SET_Name = model.name?.Replace("''", "'");
                set.SET_Value = model.value?.Replace("''", "'");

                return set;
            }

            /// <summary>
            /// Builds a new entity the same way, so a model made by the entity constructor converts
            /// back to the original text.
            /// </summary>
            public Setting NewSET_SETTINGFromSettingModel(SettingModel model)
            {
                return new Setting
                {
                    SET_ID = model.id,
                    SET_Type = model.type,
                    SET_Status = model.status,
                    SET_Name = model.name?.Replace("''", "'"),
                    SET_Value = model.value?.Replace("''", "'")
                };
            }

            /// <summary>
            /// A null model gives an empty string. name and value are inserted as they are, so the
            /// model must already have doubled quotes, for example from the entity constructor. The
            /// PrevUI replacement changes set.value in place.
            /// </summary>
            public static string InsertScriptFromSettingModel(SettingModel set, BaseConfig config)
            {
                string result = "";

                if (set != null)
                {
                    if (!string.IsNullOrEmpty(config.PrevUI) && !string.IsNullOrEmpty(set.value) && set.value.Contains(config.PrevUI))
                    {
                        set.value = set.value.Replace(config.PrevUI, config.UiDomain);
                    }


                    result = $"INSERT INTO [dbo].[SET_SETTING]" +
                        $" ([SET_ID]," +
                        $" [SET_Name]," +
                        $" [SET_Value]," +
                        $" [SET_Type]," +
                        $" [SET_Status]) " +
                        $"VALUES ({set.id}, " +
                        $"{(!string.IsNullOrEmpty(set.name) ? "N'" + set.name + "'" : "NULL")}" +
                        $"," +
                        $"{(!string.IsNullOrEmpty(set.value) ? "N'" + set.value + "'" : "NULL")}" +
                        $"," +
                        $"{set.type}" +
                        $"," +
                        $"{set.status});";
                }

                return result;
            }

            /// <summary>
            /// A null id gives an empty string rather than a statement.
            /// </summary>
            public static string DeleteScriptFromSET_SETTING(int? id)
            {
                string result = "";

                if (id.HasValue)
                {
                    result = $"DELETE FROM [dbo].[SET_SETTING] WHERE [SET_ID] = {id};";
                }

                return result;
            }
        }
    }
}
