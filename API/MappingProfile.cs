/*
 * Maps the DAL entities, whose columns carry table prefixes such as COM_ and USR_, to the
 * unprefixed DTOs by naming each member pair. Component is the only type mapped both ways; the
 * others go from entity to DTO only. Component settings pass through the PropertyModel and
 * PropertiesDto pair, which is registered first, so that nested map exists before the Component
 * maps use it. Program registers this profile with AddAutoMapper, and AutoMapper builds the maps
 * from this constructor.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.API
{
    /// <summary>
    /// The maps the managers call: Component and ComponentDto both ways, ComponentType to
    /// ComponentTypeDto, User to UserDto and OperationClaim to ClaimDto (lists follow the element
    /// maps).
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Both directions are needed: Component to ComponentDto turns a PropertyModel into a
            // PropertiesDto, and ComponentDto to Component turns a PropertiesDto back into a
            // PropertyModel for the unstored properties field.
            CreateMap<PropertyModel, PropertiesDto>().ReverseMap();

            CreateMap<Component, ComponentDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.COM_ID))
                .ForMember(d => d.TypeId, o => o.MapFrom(s => s.COM_TypeID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.COM_Name))
                .ForMember(d => d.Slug, o => o.MapFrom(s => s.COM_Slug))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.COM_Status))
                .ForMember(d => d.ParentId, o => o.MapFrom(s => s.COM_ParentID))
                .ForMember(d => d.Order, o => o.MapFrom(s => s.COM_Order))
                .ForMember(d => d.ShowInList, o => o.MapFrom(s => s.COM_ShowInList))
                .ForMember(d => d.CreateDate, o => o.MapFrom(s => s.COM_CreateDate))
                // properties is filled by ComponentService.GetList only; otherwise it is read from COM_Properties.
                .ForMember(d => d.Properties, o => o.MapFrom(s => s.properties ?? (string.IsNullOrEmpty(s.COM_Properties) ? null : new PropertyModel(s.COM_Properties))))
                .ForMember(d => d.TypeName, o => o.MapFrom(s => s.TypeName))
                .ForMember(d => d.UseCount, o => o.MapFrom(s => s.usecount))
                .ForMember(d => d.SubComponents, o => o.MapFrom(s => s.SubComponents));

            // COM_Properties gets no member map here, so the JSON column text is not rebuilt from
            // Properties; only the unstored properties object receives it. SubComponents is
            // ignored, so the mapped entity carries no children.
            CreateMap<ComponentDto, Component>()
                .ForMember(d => d.COM_ID, o => o.MapFrom(s => s.Id))
                .ForMember(d => d.COM_TypeID, o => o.MapFrom(s => s.TypeId))
                .ForMember(d => d.COM_Name, o => o.MapFrom(s => s.Name))
                .ForMember(d => d.COM_Slug, o => o.MapFrom(s => s.Slug))
                .ForMember(d => d.COM_Status, o => o.MapFrom(s => s.Status))
                .ForMember(d => d.COM_ParentID, o => o.MapFrom(s => s.ParentId))
                .ForMember(d => d.COM_Order, o => o.MapFrom(s => s.Order))
                .ForMember(d => d.COM_ShowInList, o => o.MapFrom(s => s.ShowInList))
                .ForMember(d => d.COM_CreateDate, o => o.MapFrom(s => s.CreateDate))
                .ForMember(d => d.properties, o => o.MapFrom(s => s.Properties))
                .ForMember(d => d.SubComponents, o => o.Ignore());

            // Only the id, name and slug are carried.
            CreateMap<ComponentType, ComponentTypeDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.CMT_ID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.CMT_Name))
                .ForMember(d => d.Slug, o => o.MapFrom(s => s.CMT_Slug));

            // Name and Surname come from the first-name and last-name columns. Claims is ignored,
            // so this map leaves the DTO without roles.
            CreateMap<User, UserDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.USR_ID))
                .ForMember(d => d.Email, o => o.MapFrom(s => s.USR_Email))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.USR_FirstName))
                .ForMember(d => d.Surname, o => o.MapFrom(s => s.USR_LastName))
                .ForMember(d => d.Password, o => o.MapFrom(s => s.USR_Password))
                .ForMember(d => d.Type, o => o.MapFrom(s => s.USR_Type))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.USR_Status))
                .ForMember(d => d.Pages, o => o.MapFrom(s => s.USR_Pages))
                .ForMember(d => d.SiteAccess, o => o.MapFrom(s => s.USR_SiteAccess))
                .ForMember(d => d.UsePublish, o => o.MapFrom(s => s.USR_UsePublish))
                .ForMember(d => d.Claims, o => o.Ignore());

            // Each claims row becomes only its id, name and status.
            CreateMap<OperationClaim, ClaimDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.OC_ID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.OC_Name))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.OC_Status));
        }
    }
}
