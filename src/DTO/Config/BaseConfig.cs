/*
 * Configuration values held as plain strings: upload location and credentials, allowed file types,
 * site and UI addresses, cache-clear endpoints and token, neighbouring server and UI addresses,
 * mail template path, publish download and proxy settings, sibling-server sync switches and CMS
 * type.
 */
namespace Dashboard.Backend.BLL.DTO.Config;

public class BaseConfig
{
    public string UploadPath { get; set; }
    public string UploadParentFolder { get; set; }
    public string AllowedFileTypes { get; set; }
    public string BaseUrl { get; set; }
    public string UiDomain { get; set; }
    public string CacheClearFEUrl { get; set; }
    public string CacheClearUrl { get; set; }
    public string CacheClearUrlProd { get; set; }
    public string CacheToken { get; set; }
    public string PrevServer { get; set; }
    public string PrevUI { get; set; }
    public string NextServer { get; set; }
    public string NextUI { get; set; }
    public string MailTempPath { get; set; }
    public string FileDownloadForPublish { get; set; }
    public string UplodPathDomain { get; set; }
    public string SiblingServers { get; set; }
    /// <summary>
    /// SiblingSyncEnabled and IsMaster are strings, not bools, so any consumer has to parse them.
    /// </summary>
    public string SiblingSyncEnabled { get; set; }
    public string IsMaster { get; set; }
    public string PrevCMSUrl { get; set; }
    public string CMSType { get; set; }
    public string PublishProxy { get; set; }
    public string UploadPathUsername { get; set; }
    public string UploadPathPassword { get; set; }
    public string? FilePublishMode { get; set; }
}
