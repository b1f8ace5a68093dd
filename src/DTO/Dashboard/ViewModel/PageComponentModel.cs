/*
 * Editable view of one component placed on a page. It holds nested child components, list items of
 * the factory's item type, parsed property settings, the typed value fields (text, int, date,
 * tag), status strings, ordering and container and anchor ids.
 */
using System.Collections.Generic;
using Dashboard.Backend.BLL.Factory;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;

public class PageComponentModel
{
    /// <summary>
    /// Both collections start empty through collection expressions, so code can add to them without
    /// null checks.
    /// </summary>
    public List<PageComponentFactory.ItemListModel> item_list { get; set; } = [];
    public List<PageComponentModel> childComponents { get; set; } = [];
    public int        id        { get; set; }
    public int        pageID    { get; set; }
    public int        componentID{ get; set; }
    public int        order     { get; set; }
    public int        porder    { get; set; }
    public string     name      { get; set; }
    public IFormFile  File        { get; set; }
    public string     status    { get; set; }
    public string     componentstatus{ get; set; }
    public int?       parentID  { get; set; }
    public PropertyModel properties{ get; set; }
    public string        typeSlug  { get; set; }
    public string        slug      { get; set; }
    public string        headingLevel{ get; set; }
    /// <summary>
    /// The component kind is held as the ComponentTypeKind enum, next to the string typeSlug and
    /// slug fields.
    /// </summary>
    public Enums.ComponentTypeKind type { get; set; }
    public string     componentName { get; set; }
    public bool       showInList{ get; set; }
    public string     value     { get; set; }
    public int?       valueint   { get; set; }
    public DateTime?  valuedate { get; set; }
    public string     valuetag  { get; set; }
    public int        containerId  { get; set; }
    public string     anchorId  { get; set; }
}
