/*
 * Turns a reordered list of pages under one parent into one PAG_Order UPDATE per item. The model
 * holds the parent id and the items, and UpdateOrderQuery reads both and appends the statements in
 * list order.
 */
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.DAL.DTO.Page;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Entities.Dtos
{
    public class PPageOrder
    {
        public const int PackType = 7;

        public PPageOrder() { }

        public class PageOrderModel
        {
            public PageOrderModel() { }
            public int? parentId { get; set; }
            public string? parentTitle { get; set; }
            public bool isPublishPackage { get; set; }
            public List<PPageOrder.PageOrderItem> items { get; set; } = new List<PPageOrder.PageOrderItem>();

            /// <summary>
            /// Each UPDATE is also filtered by parent, so an item that is not under parentId stays
            /// unchanged. For example, parentId 5 and item {id 3, order 1} give "SET [PAG_Order] =
            /// 1 WHERE [PAG_ID] = 3 AND [PAG_ParentID] = 5". A null items list yields an empty
            /// script.
            /// </summary>
            public SqlScript UpdateOrderQuery()
            {
                var sql = new SqlScript();
                foreach (var item in this.items ?? new List<PPageOrder.PageOrderItem>())
                {
                    if (parentId.HasValue)
                    {
                        sql.Add($@"UPDATE [dbo].[PAG_PAGE] SET [PAG_Order] = {item.order} WHERE [PAG_ID] = {item.id} AND [PAG_ParentID] = {parentId.Value};");
                    }
                    else
                    {
                        // Without a parent the filter uses IS NULL, because "= NULL" never matches
                        // in SQL, so only top-level pages are reordered.
                        sql.Add($@"UPDATE [dbo].[PAG_PAGE] SET [PAG_Order] = {item.order} WHERE [PAG_ID] = {item.id} AND [PAG_ParentID] IS NULL;");
                    }
                }
                return sql;
            }
        }

        public class PageOrderItem
        {
            public PageOrderItem() { }
            public int id { get; set; }
            public int order { get; set; }
            public string? title { get; set; }
        }
    }
}
