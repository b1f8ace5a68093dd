namespace Dashboard.Backend.BLL.DTO.Config;


/// <summary>
/// Holds the captcha check flag and its keys.
/// </summary>
public class GoogleCaptchaSetting
{
    public bool Check { get; set; }
    public string SiteKey { get; set; }
    public string SecretKey { get; set; }
    /// <summary>
    /// Where the token is verified; empty means Google's siteverify address.
    /// </summary>
    public string VerifyUrl { get; set; }
}
