namespace Dashboard.Backend.BLL.DTO.Config;

/// <summary>
/// The next CMS a publish goes to and the previous server files are fetched from.
/// </summary>
public class RemoteServerSettings
{
    public string NextCmsUrl { get; set; }
    public string NextCmsUsername { get; set; }
    public string NextCmsPassword { get; set; }
    public string PrevServerUrl { get; set; }
    public string PrevServerUsername { get; set; }
    public string PrevServerPassword { get; set; }
}
