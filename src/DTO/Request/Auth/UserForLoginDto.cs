/*
 * Login input posted by a user: email, password and recaptcha value.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Auth
{
    public class UserForLoginDto
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Recaptcha { get; set; }
    }
}
