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
                client.Send(message);
            }
        }
    }
}
