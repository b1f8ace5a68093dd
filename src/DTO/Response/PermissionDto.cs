namespace Dashboard.Backend.BLL.DTO.Response
{
    /// <summary>
    /// One entry of the permission catalogue: the id stored in ROLE_PermissionId, the
    /// "Area.Action" key a policy names and a description.
    /// </summary>
    public class PermissionDto
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Description { get; set; }
    }
}
