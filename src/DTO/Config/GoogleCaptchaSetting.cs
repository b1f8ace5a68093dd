namespace Dashboard.Backend.BLL.DTO.Config;


/// <summary>
/// Holds the captcha check flag and its keys.
/// </summary>
public class GoogleCaptchaSetting
{
    public bool Check { get; set; }
    public string SiteKey { get; set; }
    public string SecretKey { get; set; }
}
