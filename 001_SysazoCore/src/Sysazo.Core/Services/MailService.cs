using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// Sends mail through the SMTP settings of the configuration file (system.net/mailSettings).
    /// </summary>
    public class MailService
    {
        public void Send(MailMessage message)
        {
            using (var client = new SmtpClient())
            {
                // Mono's SmtpClient ignores deliveryMethod; the pickup folder is relative to the application directory
                var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                if (smtp != null && smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, smtp.SpecifiedPickupDirectory.PickupDirectoryLocation);
                }
                client.Send(message);
            }
        }
    }
}
