/*
 * Declares HTTP client helpers for a POST with a request object and for GETs that return text or
 * raw bytes. Each takes a user token, plus a username and password that default to empty strings.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IProdService
    {
        //----------------------------------------COMMON------------------------------------------
        string HttpPostClient(string serviceUrl, object request, string userToken,string username = "", string password = "", string prevCMSServer = "");
        string HttpGetClient(string serviceUrl, string userToken, string username="", string password="");
        /// <summary>
        /// The bytes variant has the same parameters as HttpGetClient but returns a byte array
        /// instead of a string.
        /// </summary>
        byte[] HttpGetClientBytes(string serviceUrl, string userToken, string username = "", string password = "");
    }
}
