/*
 * Posts a request object to a service URL with a token and optional credentials, returning a
 * string.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPublishSyncClient
    {
        string Post(string serviceUrl, object request, string userToken, string username = "", string password = "", string prevCMSServer = "");
    }
}
