/*
 * Contract for HTTP POST and GET calls to a service URL with a user token and optional
 * credentials, returning text or, for one GET, raw bytes.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services;

public interface IProdService
{
    string HttpPostClient(string serviceUrl, object request, string userToken, string username="", string password="", string prevCMSServer="");
    string HttpGetClient(string serviceUrl, string userToken, string username = "", string password = "");
    byte[] HttpGetClientBytes(string serviceUrl, string userToken, string username = "", string password = "");

}
