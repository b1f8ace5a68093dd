using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Net.Mail;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class MailHelper
    {
        /// <summary>
        /// Reads the template file templateName from BaseConfig:MailTempPath and replaces each key
        /// of replacements with its value.
        /// </summary>
        public static string BuildTemplate(string templateName, Dictionary<string, string> replacements, IConfiguration configuration)
        {
            var body = System.IO.File.ReadAllText(Path.Combine(configuration["BaseConfig:MailTempPath"] ?? "", templateName));
            foreach (var replacement in replacements ?? new Dictionary<string, string>())
            {
                body = body.Replace(replacement.Key, replacement.Value ?? "");
            }
            return body;
        }

        /// <summary>
        /// Sends an HTML mail over SMTP with the settings smtpHost, smtpPort, smtpUsername,
        /// smtpPassword, smtpFrom and smtpEnableSsl; the attachment and cc are optional.
        /// </summary>
        public static void SendMail(ISettingService settingService, string to, string subject, string body, string attachmentPath, string cc)
        {
            string Setting(string name) => settingService.GetBySlug(name)?.SET_Value;

            using var message = new MailMessage(Setting("smtpFrom"), to, subject, body) { IsBodyHtml = true };
            if (!string.IsNullOrEmpty(cc))
                message.CC.Add(cc);
            if (!string.IsNullOrEmpty(attachmentPath))
                message.Attachments.Add(new Attachment(attachmentPath));

            using var client = new SmtpClient(Setting("smtpHost"), int.TryParse(Setting("smtpPort"), out var port) ? port : 25)
            {
                EnableSsl = bool.TryParse(Setting("smtpEnableSsl"), out var ssl) && ssl
            };
            if (!string.IsNullOrEmpty(Setting("smtpUsername")))
                client.Credentials = new NetworkCredential(Setting("smtpUsername"), Setting("smtpPassword"));
            client.Send(message);
        }
    }
}
