/*
 * A claim with an id, a name and an integer status, as listed in UserDto.Claims.
 */
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.DTO.Dashboard.Auth;

public class ClaimDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Status { get; set; }
}
