/*
 * Sends a plain-text notification email over SMTP, but only when the licensing flag for system
 * notifications is on. The recipient comes from a shared static field, which callers must set
 * before calling SendMail. Each call builds one message, opens its own authenticated connection,
 * sends and disconnects.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using MailKit.Net.Smtp;
using MimeKit;
using KVM.Protocol.PermissionSystem;

namespace KVM.Protocol
{
    public static class Mail
    {

        /// <summary>
        /// Shared by every SendMail call, so setting it changes the recipient for all later
        /// notifications.
        /// </summary>
        public static string destinationAddress;


        /// <summary>
        /// This method sends a mail via smtp.gmail.com port587 secure
        /// </summary>
        /// <param name="text">Message content</param>
        public static void SendMail(string text)
        {
            // When notifications are not licensed, the method returns without building a message
            // or opening a connection.
            if (!Licensing.NotifyOverSystemEnabled)
                return;

            MimeMessage message = new MimeMessage();
            message.From.Add(new MailboxAddress("alnevan", "notifications@mailer.example"));
            message.To.Add(new MailboxAddress("", destinationAddress));
            message.Subject = "Testmail";
            message.Body = new TextPart("plain")
            {
                Text = text
            };
            // The using block disposes the client even when Connect, Authenticate or Send throws,
            // and the exception still reaches the caller.
            using (SmtpClient client = new SmtpClient())
            {
                // With STARTTLS on port 587 the connection starts unencrypted and is upgraded
                // before the credentials are sent.
                client.Connect("smtp.gmail.com", 587, MailKit.Security.SecureSocketOptions.StartTls, new CancellationToken());
                client.Authenticate("notifications@mailer.example", "<smtp-password>", new CancellationToken());
                client.Send(message);
                client.Disconnect(true, new CancellationToken());
            }
        }
    }
}
