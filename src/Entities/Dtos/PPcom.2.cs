/*
 * Turns page component and component entities into flat models, and turns those models into T-SQL
 * INSERT and DELETE text for PCOM_PAGE_COMPONENT and COM_COMPONENT. The PcomModel constructor
 * copies an entity, doubles single quotes in name, value and valueTag, and formats dates as
 * yyyy-MM-dd HH:mm:ss. It also builds child models recursively, using only children with status 1.
 * InsertScriptFromPcomModel writes one INSERT per id, may download referenced upload files, and
 * replaces the PrevUI domain with UiDomain. A static id list shared by all calls suppresses
 * repeats until a clearing call resets it. ComponentModel escapes quotes only when it builds its
 * query.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Managers;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Entity;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace Entities.Dtos
{
    /// <summary>
    /// Holds only the nested model classes; an instance carries no state of its own.
    /// </summary>
    public class PPcom
    {
        public PPcom( )
        {
        }

        /// <summary>
        /// Flat copy of one page component row, together with its component and its active child
        /// components.
        /// </summary>
        public class PcomModel
        {

            public int id { get; set; }
            public int pageId { get; set; }

            public int componentId { get; set; }

            public int containerId { get; set; }
            /// <summary>
            /// Holds a preformatted yyyy-MM-dd HH:mm:ss string, so the insert script can place it
            /// inside CAST(N'...' AS DateTime) unchanged.
            /// </summary>
            public string createDate { get; set; }

            public int order { get; set; }
            /// <summary>
            /// When built from an entity, name, value and valueTag already have their single quotes
            /// doubled and are ready to go inside an N'...' literal; escaping them again would
            /// quadruple the quotes.
            /// </summary>
            public string? name { get; set; }
            public int status { get; set; }
            public int? parentId { get; set; }
            public string? value { get; set; }

            public string? valueTag { get; set; }

            /// <summary>
            /// Stays null when the entity has no date, and the insert script then writes NULL.
            /// </summary>
            public string? valueDate { get; set; }

            public int? valueInt { get; set; }

            /// <summary>
            /// Unlike name and value, quotes here are left raw; the insert script doubles them.
            /// </summary>
            public string? properties { get; set; }

            public List<PcomModel>? subPcomModels { get; set; }

            public ComponentModel? componentModel { get; set; }
            /// <summary>
            /// Defaults to true for every instance, including those built from an entity.
            /// </summary>
            public bool isPublishPackage { get; set; } = true;

            public PcomModel( )
            {
            }
            /// <summary>
            /// Reads the entity's PComponent and subPcoms, so the component must be loaded or
            /// ComponentModel's constructor throws NullReferenceException.
            /// </summary>
            public PcomModel(PageComponent model)
            {
                // Each int is copied by formatting the entity value and parsing it back; if a
                // source is a null nullable, ToString gives an empty string and int.Parse throws
                // FormatException.
                this.id = int.Parse(model.PCOM_ID.ToString());
                this.pageId = int.Parse(model.PCOM_PageID.ToString());
                this.componentId = int.Parse(model.PCOM_ComponentID.ToString());

                // With no container, containerId stays 0, and the insert script writes that 0
                // rather than NULL.
                if (model.PCOM_ContainerID.HasValue)
                {
                    this.containerId = int.Parse(model.PCOM_ContainerID.ToString());
                }

                // Value throws InvalidOperationException when the entity has no create date.
                this.createDate = model.PCOM_CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                this.order = int.Parse(model.PCOM_Order.ToString());
                this.name = model.PCOM_Name;

                if (!string.IsNullOrEmpty(this.name))
                {
                    // Doubling turns it's into it''s, which SQL reads back as it's inside N'...';
                    // the Contains check only skips the Replace when there is nothing to change.
                    if (this.name.Contains("'"))
                    {
                        this.name = this.name.Replace("'", "''");
                    }
                }

                this.status = int.Parse(model.PCOM_Status.ToString());
                this.parentId = model.PCOM_ParentID;
                this.value = model.PCOM_Value;

                if (!string.IsNullOrEmpty(this.value))
                {
                    if (this.value.Contains("'"))
                    {
                        this.value = this.value.Replace("'", "''");
                    }
                }
                this.valueTag = model.PCOM_ValueTag;
                if (!string.IsNullOrEmpty(this.valueTag))
                {
                    if (this.valueTag.Contains("'"))
                    {
                        this.valueTag = this.valueTag.Replace("'", "''");
                    }
                }

                if(model.PCOM_ValueDate.HasValue)
                {
                    this.valueDate = model.PCOM_ValueDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                this.valueInt = model.PCOM_ValueInt;
                this.properties = model.PCOM_Properties;
                this.componentModel = new ComponentModel(model.PComponent);
                // Always a list, empty rather than null when there are no children.
                this.subPcomModels = new List<PcomModel>();

                if (model.subPcoms != null)
                {
                    // Only children with status 1 are kept, and because each child goes through
                    // this same constructor, the filter applies at every depth.
                    foreach (var item in model.subPcoms.Where(t => t.PCOM_Status == 1).ToList())
                    {
                        this.subPcomModels.Add(new PcomModel(item));
                    }
                }
            }

            /// <summary>
            /// Returns an empty string instead of a statement when id is null, so concatenating the
            /// result adds nothing.
            /// </summary>
            public static string DeleteQueryPCOM_PAGE_COMPONENT(int? id)
            {
                string result = "";

                if (id.HasValue)
                {
                    result = $"DELETE FROM [dbo].[PCOM_PAGE_COMPONENT] WHERE [PCOM_ID] = {id};";
                }

                return result;
            }

            /// <summary>
            /// Static, so it is shared by every call on every thread; it holds the ids already
            /// scripted since the last clearing call.
            /// </summary>
            private static List<int> addedNewComIds = new List<int>();
            public static string InsertScriptFromPcomModel(PcomModel model, BaseConfig _config, ProxyConfig _proxy, bool clearAddedNewComIds = false, List<string> downloadErrors = null)
            {
                // A clearing call only resets the list and returns an empty string, ignoring the
                // model; a script run therefore starts with one clearing call and then makes one
                // call per model.
                if (clearAddedNewComIds)
                {
                    addedNewComIds = new List<int>();
                }
                else
                {
                    string result = "";

                    if (model != null)
                    {
                        // A model with id 0 produces no statement.
                        if (!model.id.Equals(0))
                        {
                            // A second call with an id already in the list returns an empty
                            // string, so each row is inserted at most once per run.
                            if (!addedNewComIds.Contains(model.id))
                            {   
                                if(model.componentModel != null)
                                {
                                    // Only for component type ids 8 or 10 whose value mentions
                                    // "uploads" is the file fetched. GetAwaiter().GetResult()
                                    // blocks the calling thread until the download finishes.
                                    if(
                                        (model.componentModel.typeId.Equals(8) || model.componentModel.typeId.Equals(10))
                                        && (!string.IsNullOrEmpty(model.value) && model.value.Contains("uploads"))
                                    )
                                    {
                                        try
                                        {
                                            var filename = FileDownloader.FileDownloadForPublishAsync(model.value, _config, _proxy).GetAwaiter().GetResult();
                                        }
                                        catch(Exception ex) when (downloadErrors != null)
                                        {
                                            // Because of the exception filter, errors are
                                            // collected only when a list was supplied. With a null
                                            // list the exception escapes this method and the id is
                                            // not recorded. An entry reads like: banner (id: 5):
                                            // /uploads/a.png -> message.
                                            downloadErrors.Add($"{model.name} (id: {model.id}): {model.value} -> {ex.Message}");
                                        }
                                    }
                                }

                                // This changes model.value in place, after any download has
                                // already used the original value.
                                if (!string.IsNullOrEmpty(_config.PrevUI))
                                {
                                    if (!string.IsNullOrEmpty(model.value) && model.value.Contains(_config.PrevUI))
                                    {
                                        model.value = model.value.Replace(_config.PrevUI, _config.UiDomain);
                                    }
                                }

                                // name, value and valueTag are written without further escaping,
                                // while properties is escaped here. For all four, an empty string
                                // also becomes NULL. Example: name it''s gives N'it''s', and name
                                // null gives NULL.
                                result = $"INSERT INTO " +
                                  $"[dbo].[PCOM_PAGE_COMPONENT] " +
                                  $"([PCOM_ID]" +
                                  $",[PCOM_PageID]" +
                                  $",[PCOM_ComponentID]" +
                                  $",[PCOM_CreateDate]" +
                                  $",[PCOM_Order]" +
                                  $",[PCOM_Name]" +
                                  $",[PCOM_Status]" +
                                  $",[PCOM_ParentID]" +
                                  $",[PCOM_Value]" +
                                  $",[PCOM_ValueTag]" +
                                  $",[PCOM_ValueDate]" +
                                  $",[PCOM_ValueInt]" +
                                  $",[PCOM_ContainerID]" +
                                  $",[PCOM_Properties])" +
                                  $"VALUES ({model.id}" +
                                  $"," +
                                  $"{model.pageId}" +
                                  $"," +
                                  $"{model.componentId}" +
                                  $",CAST(" +
                                  $"N'{model.createDate}' AS DateTime)" +
                                  $",{model.order}" +
                                  $"," +
                                  $"{(!string.IsNullOrEmpty(model.name) ? "N'" + model.name + "'" : "NULL")}" +
                                  $",{model.status}" +
                                  $"," +
                                  $"{(model.parentId.HasValue ? model.parentId.Value.ToString() : "NULL")}" +
                                  $"," +
                                  $"{(!string.IsNullOrEmpty(model.value) ? "N'" + model.value + "'" : "NULL")}" +
                                  $"," +
                                  $"{(!string.IsNullOrEmpty(model.valueTag) ? "N'" + model.valueTag + "'" : "NULL")}" +
                                  $"," +
                                  "" +
                                  $"{(!string.IsNullOrEmpty(model.valueDate) ? "CAST(N'" + model.valueDate + "' AS DateTime)" : "NULL")}" +
                                  $"," +
                                  "" +
                                  $"{(model.valueInt.HasValue ? model.valueInt.Value.ToString() : "NULL")}" +
                                  $"," +
                                  "" +
                                  $"{model.containerId}" +
                                  $"," +
                                  $"{(!string.IsNullOrEmpty(model.properties) ? "N'" + model.properties.Replace("'", "''") + "'" : "NULL")});";

                                // The id is recorded only after its script is built, so a failed
                                // download with no error list leaves it unrecorded.
                                addedNewComIds.Add(model.id);
                            }
                        }
                    }

                    return result;
                }

                return "";
            }
        }

        /// <summary>
        /// Flat copy of a component row. Unlike PcomModel, its constructor leaves quotes untouched,
        /// and AddComponentQuery escapes them.
        /// </summary>
        public class ComponentModel
        {
            public int id { get; set; }
            public int typeId { get; set; }
            public string? name { get; set; }
            public string createDate { get; set; }
            public int status { get; set; }
            public bool showInList { get; set; }
            public int? parentId { get; set; }
            public string? slug { get; set; }
            public string? properties { get; set; }
            public int? order { get; set; }


            public ComponentModel( )
            {
            }

            /// <summary>
            /// COM_TypeID.Value and COM_Status.Value throw InvalidOperationException when they are
            /// null. A null COM_ShowInList becomes false.
            /// </summary>
            public ComponentModel(Component model)
            {
                this.id = model.COM_ID;
                this.typeId = model.COM_TypeID.Value;
                this.name = model.COM_Name;
                this.createDate = model.COM_CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
                this.status = model.COM_Status.Value;
                this.showInList = model.COM_ShowInList.HasValue ? model.COM_ShowInList.Value : false;
                this.parentId = model.COM_ParentID;
                this.slug = model.COM_Slug;
                this.properties = model.COM_Properties;
                this.order = model.COM_Order;
            }

            /// <summary>
            /// Returns an empty string for a null model or id 0. name, slug and properties get
            /// their quotes doubled here, showInList is written as 1 or 0, and null parentId or
            /// order become NULL.
            /// </summary>
            public static string AddComponentQuery(ComponentModel model)
            {
                string result = "";

                if (model != null)
                {
                    if (!model.id.Equals(0))
                    {
                        result = $"INSERT INTO [dbo].[COM_COMPONENT] " +
                                              $"([COM_ID]" +
                                              $",[COM_TypeID]" +
                                              $",[COM_Name]" +
                                              $",[COM_CreateDate]" +
                                              $",[COM_Status]" +
                                              $",[COM_ShowInList]" +
                                              $",[COM_ParentID]" +
                                              $",[COM_Slug]" +
                                              $",[COM_Properties]" +
                                              $",[COM_Order])" +
                                              $" VALUES ({model.id}, {model.typeId}, {(!string.IsNullOrEmpty(model.name) ? "N'" + model.name.Replace("'", "''") + "'" : "NULL")}, " +
                                              $"CAST(N'{model.createDate}' AS DateTime), {model.status}" +
                                              $",{(model.showInList ? "1" : "0")}" +
                                              $",{(model.parentId.HasValue ? model.parentId.Value.ToString() : "NULL")}" +
                                              $", {(!string.IsNullOrEmpty(model.slug) ? "N'" + model.slug.Replace("'", "''") + "'" : "NULL")}" +
                                              $", {(!string.IsNullOrEmpty(model.properties) ? "N'" + model.properties.Replace("'", "''") + "'" : "NULL")}" +
                                              $", {(model.order.HasValue ? model.order.Value.ToString() : "NULL")});";
                    }
                }

                return result;
            }
        }

    }


}
