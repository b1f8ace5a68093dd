/*
 * Sends a mail built from a named template to a list of addresses, given key-value replacements,
 * and reports a bool.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IMailService
    {
        bool SendMail(Dictionary<string, string> replacements, string templateName, string mailTitle, List<string> mailAdresses);
    }
}
