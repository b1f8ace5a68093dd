/*
 * Resolves a message text from a key and a language string.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ILocalizationService
    {
        string GetMessage(string key, string lang);
    }
}
