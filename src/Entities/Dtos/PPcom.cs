/*
 * Maps page-component and component entities into models and generates INSERT or DELETE text for
 * PCOM_PAGE_COMPONENT and COM_COMPONENT. The PcomModel constructor walks child components
 * recursively, keeps only active ones and attaches a ComponentModel for the definition.
 * InsertScriptFromPcomModel emits one row per call and records each emitted id in a static list
 * shared by all callers, so a repeated id is skipped. A call with clearAddedNewComIds set must
 * come before each new batch, or ids from an earlier batch are still skipped. Before emitting, it
 * may download a referenced file and rewrite an old UI domain in the value.
 */
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using static Entities.Dtos.PPcom;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.BLL.Helpers;
using static Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using System.Collections.Generic;

namespace Entities.Dtos
{
    public class PPcom
    {
        public PPcom() { }
        /// <summary>
        /// One PCOM_PAGE_COMPONENT row with its component definition and its active child rows;
        /// text fields are quote-doubled for later use in SQL.
        /// </summary>
        public class PcomModel
        {
            public PcomModel() { }

            public PcomModel(PageComponent model)
            {
                this.id = model.PCOM_ID;
                this.pageId = model.PCOM_PageID;
                this.componentId = model.PCOM_ComponentID;
                if (model.PCOM_ContainerID.HasValue)
                {
                    this.containerId = model.PCOM_ContainerID.Value;
                }
                // PCOM_CreateDate.Value throws when the column is null.
                this.createDate = model.PCOM_CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                // The order goes through its string form, and int.Parse throws FormatException
                // when that string is not an integer, for example when it prints as an empty
                // string.
                this.order = int.Parse(model.PCOM_Order.ToString());
                this.name = model.PCOM_Name;
                // name, value, valueTag and anchorId are doubled here and are exactly the four
                // fields the INSERT passes through Unescape.
                if (!string.IsNullOrEmpty(this.name) && this.name.Contains("'"))
                {
                    this.name = this.name.Replace("'", "''");
                }
                this.status = model.PCOM_Status;
                this.parentId = model.PCOM_ParentID;
                this.value = model.PCOM_Value;
                if (!string.IsNullOrEmpty(this.value) && this.value.Contains("'"))
                {
                    this.value = this.value.Replace("'", "''");
                }
                this.valueTag = model.PCOM_ValueTag;
                if (!string.IsNullOrEmpty(this.valueTag) && this.valueTag.Contains("'"))
                {
                    this.valueTag = this.valueTag.Replace("'", "''");
                }
                if (model.PCOM_ValueDate.HasValue)
                {
                    this.valueDate = model.PCOM_ValueDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                this.valueInt = model.PCOM_ValueInt;
                this.properties = model.PCOM_Properties;
                this.anchorId = model.PCOM_AnchorId;
                if (!string.IsNullOrEmpty(this.anchorId) && this.anchorId.Contains("'"))
                {
                    this.anchorId = this.anchorId.Replace("'", "''");
                }
                // ComponentModel dereferences model.PComponent, so it has to be loaded; a null
                // throws NullReferenceException.
                componentModel = new ComponentModel(model.PComponent);

                this.subPcomModels = new List<PcomModel>();
                // Children with any status other than Active are dropped. Each kept child runs
                // this same constructor, so inactive rows are pruned at every depth. A null
                // subPcoms gives an empty list.
                if (model.subPcoms != null)
                {
                    {
                        var activeSubPcoms = model.subPcoms.Where(t => t.PCOM_Status == (int)Enums.Status.Active).ToList();
                        foreach (var item in activeSubPcoms)
                        {
                            this.subPcomModels.Add(new PcomModel(item));
                        }
                    }
                }
            }
            public int id { get; set; }
            public int pageId { get; set; }
            public int componentId { get; set; }
            public int containerId { get; set; }
            public string createDate { get; set; }

            public int order { get; set; }
            public string name { get; set; }
            public int status { get; set; }
            public int? parentId { get; set; }
            public string value { get; set; }
            public string valueTag { get; set; }
            public string valueDate { get; set; }
            public int? valueInt { get; set; }
            public string properties { get; set; }
            public string anchorId { get; set; }
            public List<PcomModel>? subPcomModels { get; set; }
            public ComponentModel componentModel { get; set; }

            /// <summary>
            /// This constructor never sets containerModels, so it stays null here.
            /// </summary>
            public List<PContainerModel>? containerModels { get; set; }

            public bool isPublishPackage { get; set; } = true;

            /// <summary>
            /// Static, so every caller in the process shares it and it outlives single calls; it
            /// lists the ids emitted since the last reset.
            /// </summary>
            private static List<int> addedNewComIds = new List<int>();

            /// <summary>
            /// DELETE statement for a single PCOM_PAGE_COMPONENT row by id. Returns
            /// an empty SqlScript when <paramref name="id"/> is null so the publish
            /// cascade can call this unconditionally.
            /// </summary>
            public static SqlScript DeleteQueryPCOM_PAGE_COMPONENT(int? id)
            {
                var sql = new SqlScript();
                if (id != null)
                {
                    sql.Add($@"DELETE FROM [dbo].[PCOM_PAGE_COMPONENT] WHERE [PCOM_ID] = {id};");
                }

                return sql;
            }

            /// <summary>
            /// Returns at most one INSERT per call. The checks run in this order: reset, null, id
            /// 0, already emitted, then download, domain rewrite and insert. Calling twice with id
            /// 40 returns the INSERT first and an empty script second until a reset.
            /// </summary>
            public static SqlScript InsertScriptFromPcomModel(
                PPcom.PcomModel model,
                BaseConfig _config,
                ProxySetting _proxy,
                RemoteServerSettings _servers,
                bool clearAddedNewComIds = false,
                List<string>? downloadErrors = null)
            {
                // The reset branch returns an empty script at once and ignores model, so resetting
                // and inserting take separate calls.
                if (clearAddedNewComIds)
                {
                    addedNewComIds = new List<int>();
                    return new SqlScript();
                }

                var sql = new SqlScript();

                if (model == null) return sql;
                if (model.id.Equals(0)) return sql;
                if (addedNewComIds.Contains(model.id)) return sql;

                // --- File download branch ---
                if (model.componentModel != null &&
                    (model.componentModel.typeId == 8 || model.componentModel.typeId == 10) &&
                    !string.IsNullOrEmpty(model.value) &&
                    model.value.Contains("uploads"))
                {
                    try
                    {
                        FileDownloader.FileDownloadForPublishAsync(model.value, _config, _proxy, _servers).GetAwaiter().GetResult();
                    }
                    catch (Exception ex) when (downloadErrors != null)
                    {
                        downloadErrors.Add($"{model.name} (id: {model.id}): {model.value} -> {ex.Message}");
                    }
                }

                // Replaces every occurrence of PrevUI in value with UiDomain. This changes the
                // caller's model, so the rewrite persists after the call.
                if (!string.IsNullOrEmpty(_config.PrevUI) && !string.IsNullOrEmpty(model.value) && model.value.Contains(_config.PrevUI))
                {
                    model.value = model.value.Replace(_config.PrevUI, _config.UiDomain);
                }

                // --- The row itself ---
                sql.Add($@"INSERT INTO [dbo].[PCOM_PAGE_COMPONENT]
                            ([PCOM_ID], [PCOM_PageID], [PCOM_ComponentID], [PCOM_CreateDate], [PCOM_Order], [PCOM_Name], [PCOM_Status],
                            [PCOM_ParentID], [PCOM_Value], [PCOM_ValueTag], [PCOM_ValueDate], [PCOM_ValueInt], [PCOM_ContainerID], [PCOM_Properties], [PCOM_AnchorId])
                            VALUES ({model.id}, {model.pageId}, {model.componentId}, CAST({model.createDate ?? ""} AS DateTime), {model.order},
                            {SqlScript.TextOrNull(SqlScript.Unescape(model.name))}, {model.status}, {model.parentId},
                            {SqlScript.TextOrNull(SqlScript.Unescape(model.value))}, {SqlScript.TextOrNull(SqlScript.Unescape(model.valueTag))},
                            CAST({SqlScript.TextOrNull(model.valueDate)} AS DateTime), {model.valueInt}, {model.containerId},
                            {SqlScript.TextOrNull(model.properties)}, {SqlScript.TextOrNull(SqlScript.Unescape(model.anchorId))});");
                // The id is recorded only after the statement is built, so an id whose download
                // threw without an error list is tried again on the next call.
                addedNewComIds.Add(model.id);

                return sql;
            }
        }

        /// <summary>
        /// One COM_COMPONENT row; unlike the other models, it does no quote doubling.
        /// </summary>
        public class ComponentModel
        {
            public ComponentModel() { }

            public ComponentModel(Component model)
            {
                this.id = model.COM_ID;
                // COM_TypeID.Value and COM_Status.Value throw when null, while a null
                // COM_ShowInList becomes false.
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
            public int id { get; set; }
            public int typeId { get; set; }
            public string name { get; set; }
            public string createDate { get; set; }
            public int status { get; set; }
            public bool showInList { get; set; }
            public int? parentId { get; set; }
            public string slug { get; set; }
            public string properties { get; set; }
            public int? order { get; set; }

            /// <summary>
            /// Returns an empty script for a null model or an id of 0. Text fields go through
            /// TextOrNull only, which matches a constructor that does no quote doubling.
            /// </summary>
            public static SqlScript AddComponentQuery(ComponentModel model)
            {
                var sql = new SqlScript();
                if (model == null) return sql;
                if (model.id.Equals(0)) return sql;

                sql.Add($@"INSERT INTO [dbo].[COM_COMPONENT]
                        ([COM_ID], [COM_TypeID], [COM_Name], [COM_CreateDate], [COM_Status], [COM_ShowInList], [COM_ParentID], [COM_Slug], [COM_Properties], [COM_Order])
                        VALUES ({model.id}, {model.typeId}, {SqlScript.TextOrNull(model.name)}, CAST({model.createDate ?? ""} AS DateTime),
                        {model.status}, {model.showInList}, {model.parentId}, {SqlScript.TextOrNull(model.slug)},
                        {SqlScript.TextOrNull(model.properties)}, {model.order});");

                return sql;
            }
        }
    }
}
