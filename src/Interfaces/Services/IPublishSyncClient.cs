/*
 * Declares posting a request object to a service URL, and uploading a set of links to a target
 * server that reports a success flag and a message.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPublishSyncClient
    {
        string Post(string serviceUrl, object request, string userToken, string username = "", string password = "", string prevCMSServer = "");
        (bool success, string message) UploadFilesIfEnabled(string targetServer, IEnumerable<string> links, bool onlyMissing = false, string prevCMSServer = "");
    }
}
