/*
 * New role data: a name, an integer status and the permission ids to assign.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Request.PermissionRole
{
    public class AddRoleRequest
    {
        public string name { get; set; }
        public int status { get; set; }
        public List<int> permissions { get; set; }
    }
}
