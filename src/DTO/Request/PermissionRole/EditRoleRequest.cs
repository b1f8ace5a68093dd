/*
 * Same shape as the add-role request, plus the id of the role being edited.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Request.PermissionRole
{
    public class EditRoleRequest
    {
        public int id { get; set; }
        public string name { get; set; }
        public int status { get; set; }
        public List<int> permissions { get; set; }
    }
}
