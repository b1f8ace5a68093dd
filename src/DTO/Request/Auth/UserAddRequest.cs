namespace Dashboard.Backend.BLL.DTO.Request.Auth
{
    /// <summary>
    /// A new staff user with one role; CategoryPageIds are the pages the user may edit.
    /// </summary>
    public class UserAddRequest
    {
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Password { get; set; }
        public string RepeatPassword { get; set; }
        public int Role { get; set; }
        public List<int> CategoryPageIds { get; set; }
    }
}
