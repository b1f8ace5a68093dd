using Dashboard.Backend.BLL.DTO.Dashboard.Auth;

namespace Dashboard.Backend.BLL.DTO.Response.Auth
{
    /// <summary>
    /// A user as shown and edited in the user form; the password fields are only read on edit.
    /// </summary>
    public class UserDetailDto
    {
        public int id { get; set; }
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public int Status { get; set; }
        public bool UsePublish { get; set; }
        public List<ClaimDto> Claims { get; set; }
        public List<int> Pages { get; set; } = new List<int>();
        public List<int> Access { get; set; } = new List<int>();
        public string Password { get; set; }
        public string RepeatPassword { get; set; }
        public string CurrentPassword { get; set; }
    }
}
