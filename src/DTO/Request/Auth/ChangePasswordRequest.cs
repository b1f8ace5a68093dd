/*
 * Password change form: the old password, the new one entered twice, and a recaptcha value.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Auth
{
    public class ChangePasswordRequest
    {
        public string oldPass { get; set; }
        public string newPass { get; set; }
        public string newPassAgain { get; set; }
        public string recaptcha { get; set; }
    }
}
