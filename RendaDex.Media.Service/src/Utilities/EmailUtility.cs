/*
 * Builds one message with every address in toEmails as a recipient and sends it synchronously,
 * logging in with the sender's own address as the user name.
 */
using System.Net;
using System.Net.Mail;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Sends plain-text mail through an SMTP server that takes the sender's account and password.
    /// </summary>
    public static class EmailUtility
    {
        public static void SendMail(string content, string mailFrom, string mailFromPassword, string emailServerHost, int emailServerPort, string[] toEmails)
        {
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient(emailServerHost, emailServerPort))
            {
                message.From = new MailAddress(mailFrom);
                // toEmails must not be null. An empty array leaves the message with no recipient,
                // and SmtpClient refuses to send such a message.
                foreach (string to in toEmails)
                {
                    message.To.Add(to);
                }
                message.Body = content;
                client.Credentials = new NetworkCredential(mailFrom, mailFromPassword);
                client.Send(message);
            }
        }
    }
}
