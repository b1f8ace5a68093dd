/*
 * Sends a templated e-mail. The named template is filled once from the replacement pairs using
 * configuration, and that body is handed to MailHelper for the listed addresses, with the setting
 * service supplied for sending. Failures are logged rather than thrown, and the boolean result
 * tells the caller whether a send went through.
 */
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.Services
{
    public class MailService : IMailService
    {
        private readonly IConfiguration _configuration;
        private readonly ISettingService _settingService;
        private readonly ILogger<MailService> _logger;

        public MailService(IConfiguration configuration, ISettingService settingService, ILogger<MailService> logger)
        {
            _configuration = configuration;
            _settingService = settingService;
            _logger = logger;
        }

        /// <summary>
        /// Belirtilen şablons ve içeriklere göre mail gönderen metot.
        /// </summary>
        /// <param name="replacements">Şablondaki yerine konacak değerler (key-value pair)</param>
        /// <param name="templateName">Kullanılacak e-posta şablonunun adı</param>
        /// <param name="mailTitle">Gönderilecek e-postanın başlığı</param>
        /// <param name="mailAdresses">E-posta alacak alıcıların listesi</param>
        /// <returns>E-posta gönderimi başarılıysa true, aksi takdirde false döner.</returns>
        public bool SendMail(Dictionary<string, string> replacements, string templateName, string mailTitle, List<string> mailAdresses)
        {
            // The body is built once, before the loop, so the template is read and filled a single
            // time for the whole call.
            var mailBody = MailHelper.BuildTemplate(templateName, replacements, _configuration); // (Onay E-posta şablonu, şablon içeriği, Configuration)
            var sent = false;

            foreach (var mailTo in mailAdresses)
            {
                // Null or empty entries are skipped, and surrounding spaces are trimmed from the
                // rest before sending.
                if (!string.IsNullOrEmpty(mailTo))
                {
                    try
                    {
                        MailHelper.SendMail(_settingService, mailTo.Trim(), mailTitle, mailBody, null, ""); // (Alıcı, Konu, Şablon, Resim)
                        sent = true;
                    }
                    catch (Exception ex)
                    {
                        // A failed send is logged at critical level with the address, and the loop
                        // moves on to the next entry instead of rethrowing.
                        _logger.LogCritical(ex, $"Mail gönderimi başarısız. Error in MailService/SendMail | Mail -> {mailTo}");
                    }
                }
            }
            // False when the list is empty, holds only blank entries, or every send attempt threw.
            return sent;
        }
    }
}
