/*
 * Turns stored packages and containers into listing rows and SQL text. PackModel's Package
 * constructor copies the package fields, prefixes the id with '#', picks a Turkish type label from
 * PACK_Type and deserializes the JSON in PACK_Object to build a title. PContainer.PContainerModel
 * copies a Container entity with its date as text, and its static helpers build DELETE and INSERT
 * statements for CON_CONTAINER as strings, returning an empty string when no statement applies.
 * The insert helper also records each scripted id in a static set shared by every call.
 */
using System;
using Dashboard.Backend.DAL.Entity;
using System.Text.Json;
using static Entities.Dtos.PPage;
using static Entities.Dtos.PMenu;
using static Entities.Dtos.PFile;
using static Entities.Dtos.PSetting;
using static Entities.Dtos.PPcom;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.BLL.DTO.Config;

namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class PackModel
    {
        public PackModel() { }
        
        public int id { get; set; }
        public string packnumber { get; set; }
        public int type { get; set; }
        public string type_title { get; set; }
        public int objectid { get; set; }
        public string object_title { get; set; }
        public int userid { get; set; }
        public string username { get; set; }
        public string note { get; set; }
        public string create_date { get; set; }
        public string approve_username { get; set; }
        public string approve_date { get; set; }
        public int status { get; set; }

        /// <summary>
        /// Maps a Package row for listing; for example PACK_ID 42 gives packnumber "#42". A
        /// PACK_Type outside 1 to 6 leaves type_title and object_title null while the other fields
        /// are still copied, and this constructor does not set username or approve_username.
        /// </summary>
        public PackModel(Package p)
        {
            this.id = p.PACK_ID;
            this.packnumber = "#" + p.PACK_ID;
            this.type = p.PACK_Type;
            if (this.type == 1)
            {
                this.type_title = "SAYFA";
                // The ! operator only silences nullable warnings: if PACK_Object deserializes to
                // null, reading title throws NullReferenceException, and malformed JSON makes
                // JsonConvert throw. Title "Home" with slug "home" yields "Home(home)", with no
                // space before the parenthesis.
                PageModel? page = JsonConvert.DeserializeObject<PageModel>(p.PACK_Object);
                this.object_title = page!.title + "(" + page!.slug + ")";
            }
            else if (this.type == 2)
            {
                this.type_title = "MENÜ";
                MenuModel? menu = JsonConvert.DeserializeObject<MenuModel>(p.PACK_Object);
                this.object_title = menu!.title + "(" + menu!.slug + ")";
            }
            else if (this.type == 3)
            {
                this.type_title = "DOSYA";
                FileModel? file = JsonConvert.DeserializeObject<FileModel>(p.PACK_Object);
                this.object_title = file!.name + "(" + file!.slug + ")";
            }
            else if (this.type == 4)
            {
                this.type_title = "AYARLAR";
                SettingModel? setting = JsonConvert.DeserializeObject<SettingModel>(p.PACK_Object);
                this.object_title = setting!.name;
            }
            else if (this.type == 5)
            {
                this.type_title = "BİLEŞEN";
                PcomModel? pcom = JsonConvert.DeserializeObject<PcomModel>(p.PACK_Object);
                this.object_title = pcom!.name;
            }
            else if (this.type == 6)
            {
                this.type_title = "CONTAINER";
                // Container packages are read through PcomModel as well, and only name is taken
                // from the JSON.
                PcomModel? container = JsonConvert.DeserializeObject<PcomModel>(p.PACK_Object);
                this.object_title = container!.name;
            }
            this.userid = p.PACK_UserID;
            this.create_date = p.PACK_CreateDate.ToString("dd.MM.yyyy HH:mm:ss");
            // The ?. leaves approve_date null when the package has no approve date.
            this.approve_date = p.PACK_ApproveDate?.ToString("dd.MM.yyyy HH:mm:ss");
            this.note = p.PACK_Note;
            this.status = p.PACK_Status;
        }



    }

    /// <summary>
    /// Holder for the nested PContainerModel; apart from a constructor it has no members of its
    /// own.
    /// </summary>
    public class PContainer
    {
        public PContainer() { }


        public class PContainerModel
        {
            public List<ContainerDto> SubContainers { get; set; } = new();
            public PContainerModel() { }
            public int Id { get; set; }
            public int PageId { get; set; }
            public int Order { get; set; }
            public string Name { get; set; }
            public string Slug { get; set; }
            public int Status { get; set; }
            public int? ParentID { get; set; }
            public string CSS { get; set; }
            public string CreateDate { get; set; }

            /// <summary>
            /// Copies a Container entity, turning CON_CreateDate into "yyyy-MM-dd HH:mm:ss" text,
            /// which the insert script later embeds in a CAST to DateTime. SubContainers starts
            /// empty and is not filled from the entity.
            /// </summary>
            public PContainerModel(DAL.Entity.Container model)
            {

                this.Id = model.CON_ID;
                this.PageId = model.CON_PageID;
                this.CreateDate = model.CON_CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
                this.Order = model.CON_Order;
                this.Name = model.CON_Name;
                this.Slug = model.CON_Slug;
                this.Status = model.CON_Status;
                this.ParentID = model.CON_ParentID;
                this.CSS = model.CON_CSS;
                this.SubContainers = new List<ContainerDto>();

            }

            /// <summary>
            /// Static, so one set is shared by all calls in the process; the insert helper adds
            /// each scripted id, and HashSet ignores repeats.
            /// </summary>
            private static HashSet<int> addedIds = new HashSet<int>();
            /// <summary>
            /// Returns one DELETE for the given container id, or an empty string when id is null;
            /// for example id 12 gives DELETE FROM [dbo].[CON_CONTAINER] WHERE [CON_ID] = 12;.
            /// </summary>
            public static string DeleteQueryCON_CONTAINER(int? id)
            {
                var queryCONCONTAINER = "";


                if (id != null)
                {
                    queryCONCONTAINER = $"DELETE FROM [dbo].[CON_CONTAINER] WHERE [CON_ID] = {id};";
                }

                return queryCONCONTAINER;
            }

            /// <summary>
            /// Builds one INSERT with an explicit CON_ID, or returns an empty string when model is
            /// null or its Id is 0. Text fields become N'...' literals with single quotes doubled,
            /// or NULL when null or empty, so a name of It's becomes N'It''s'; a null CreateDate
            /// becomes an empty string inside the CAST, and a ParentID without a value becomes
            /// NULL.
            /// </summary>
            public static string InsertScriptFromContainerModel(PContainerModel model,BaseConfig _config)
            {
                var queryCONCONTAINER = "";
                if (model != null)
                {
                    if (!model!.Id.Equals(0))
                    {
                        queryCONCONTAINER = $"INSERT INTO " +
                        $"[dbo].[CON_CONTAINER] " +
                        $"(" +
                        $"[CON_ID]" +
                        $",[CON_Slug]" +
                        $",[CON_PageID]" +
                        $",[CON_CreateDate]" +
                        $",[CON_Order]" +
                        $",[CON_Name]" +
                        $",[CON_Status]" +
                        $",[CON_ParentID]" +
                        $",[CON_CSS]" +
                        $") VALUES " +
                        $"({model.Id}" +
                        $",{(!string.IsNullOrEmpty(model.Slug) ? "N'" + model.Slug.Replace("'", "''") + "'" : "NULL")}" +
                        $",{model.PageId}" +
                        $",CAST(N'{(model.CreateDate ?? string.Empty).Replace("'", "''")}' AS DateTime)" +
                        $",{model.Order}" +
                        $",{(!string.IsNullOrEmpty(model.Name) ? "N'" + model.Name.Replace("'", "''") + "'" : "NULL")}" +
                        $",{model.Status}" +
                        $",{(model.ParentID.HasValue ? model.ParentID.Value.ToString() : "NULL")}" +
                        $",{(!string.IsNullOrEmpty(model.CSS) ? "N'" + model.CSS.Replace("'", "''") + "'" : "NULL")});";
                        addedIds.Add(model.Id);

                    }
                }

                return queryCONCONTAINER;
            }
        }




    }
}
