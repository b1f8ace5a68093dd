/*
 * User data returned to callers, built from a User entity and its role permissions.
 */
using Dashboard.Backend.DAL.Entity;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.DTO.Dashboard.Auth;

public class UserDto
{
    public string Email { get; set; }
    public string Name { get; set; }
    public string Password { get; set; }
    public string Surname { get; set; }
    public int Type { get; set; }
    public int Id { get; set; }
    public int Status { get; set; }
    public string Pages { get; set; }
    public string SiteAccess { get; set; }
    public bool UsePublish { get; set; }
    public List<ClaimDto> Claims { get; set; }

    public UserDto() { }

    /// <summary>
    /// SiteAccess holds the permission ids as a JSON array; for example, permissions 3 and 7 give
    /// "[3,7]". permissionList must not be null because Select is called on it. Claims is left
    /// null, and Password is copied as stored in USR_Password.
    /// </summary>
    public UserDto(User user, List<RolePermission> permissionList)
    {
        Email = user.USR_Email;
        Name = user.USR_FirstName;
        Password = user.USR_Password;
        Surname = user.USR_LastName;
        Type = user.USR_Type;
        Id = user.USR_ID;
        Status = user.USR_Status;
        Pages = user.USR_Pages;
        SiteAccess = JsonConvert.SerializeObject(permissionList.Select(t => t.ROLE_PermissionId).ToList());
        UsePublish = user.USR_UsePublish;
    }
}
