/*
 * Declares sending a named template with key/value replacements and a title to a list of
 * addresses, reporting the result as a bool.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IMailService
    {
        bool SendMail(Dictionary<string, string> replacements, string templateName, string mailTitle, List<string> mailAdresses);
    }
}
