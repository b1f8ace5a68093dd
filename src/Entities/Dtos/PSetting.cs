/*
 * Maps a stored Setting entity to and from a flat SettingModel and builds SQL text to insert or
 * delete rows in SET_SETTING. The model constructor doubles single quotes in the name and value.
 * The conversions back to an entity and the insert script pass those fields through
 * SqlScript.Unescape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos;

public class PSetting
{
    public PSetting()
    {
    }

	/// <summary>
	/// Lower-case property names define the shape in which a setting is carried as data.
	/// </summary>
	public class SettingModel
	{
        public int id { get; set; }
        public int type { get; set; }
        public int status { get; set; }
        public string name { get; set; }
        public string value{ get; set; }
        public int? parentId { get; set; }

		public SettingModel()
		{
        }
		public SettingModel(Setting set) {
			this.id = set.SET_ID;
			this.type = set.SET_Type;
			this.status = set.SET_Status;
            this.parentId = set.SET_ParentID;
            this.name = set.SET_Name;
            // Each single quote becomes two, so a name of O'Neil is stored in the model as
            // O''Neil; an empty or null name is left as it is.
            if (!string.IsNullOrEmpty(this.name) && this.name.Contains("'"))
            {
                this.name= this.name.Replace("'", "''");
            }
            this.value = set.SET_Value;
            if (!string.IsNullOrEmpty(this.value) && this.value.Contains("'"))
            {
                this.value = this.value.Replace("'", "''");
            }
            
        }
		/// <summary>
		/// Updates the entity passed in and returns it; a null parentId keeps the entity's existing
		/// parent rather than clearing it.
		/// </summary>
		public Setting SettingModelToSET_SETTING(Setting set,SettingModel? model) {
			set.SET_ID = model.id;
			set.SET_Type = model.type;
			set.SET_Status = model.status;
			set.SET_Name = SqlScript.Unescape(model.name);
			set.SET_Value = SqlScript.Unescape(model.value);
            if (model.parentId.HasValue)
            {
                set.SET_ParentID = model.parentId.Value;
            }
            return set;
		}
		/// <summary>
		/// Unlike the update method, a missing parentId here becomes 0 through GetValueOrDefault.
		/// </summary>
		public Setting NewSET_SETTINGFromSettingModel(SettingModel model) =>
			new(){
				SET_ID = model.id,
				SET_Type = model.type,
				SET_Status = model.status,
				SET_Name = SqlScript.Unescape(model.name),
                SET_Value = SqlScript.Unescape(model.value),
                SET_ParentID = model.parentId.GetValueOrDefault()
			};
        /// <summary>
        /// Generates an INSERT script for the given SettingModel.
        /// </summary>
        /// <param name="set">The SettingModel containing the data to insert.</param>
        /// <returns>SQL script.</returns>
        public static SqlScript InsertScriptFromSettingModel(SettingModel? set, BaseConfig config, int fallbackParentId = 0)
        {
            var script = new SqlScript();

            if (set != null)
            {
                // Rewrites the model's own value in place, swapping the previous UI domain for the
                // current one, so the caller's object is changed too.
                if (set.value != null && !string.IsNullOrEmpty(config.PrevUI) && set.value.Contains(config.PrevUI))
                {
                    set.value = set.value.Replace(config.PrevUI, config.UiDomain);
                }

                // A model with no parent uses fallbackParentId, which is 0 unless the caller
                // passes one.
                var safeParentId = set.parentId ?? fallbackParentId;

                script.Add($@"INSERT INTO [dbo].[SET_SETTING] ([SET_ID], [SET_Name], [SET_Value], [SET_Type], [SET_Status], [SET_ParentID])
                        VALUES ({set.id}, {SqlScript.TextOrNull(SqlScript.Unescape(set.name))},
                        {SqlScript.TextOrNull(SqlScript.Unescape(set.value))}, {set.type}, {set.status}, {safeParentId});");
            }

            return script;
        }

        public static SqlScript DeleteScriptFromSET_SETTING(int? id)
        {
            var script = new SqlScript();

            // A null id produces an empty script with no statement.
            if (id != null)
            {
                script.Add($@"DELETE FROM [dbo].[SET_SETTING] WHERE [SET_ID] = {id};");
            }

            return script;
        }
    }
}
