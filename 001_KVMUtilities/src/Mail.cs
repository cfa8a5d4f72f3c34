/*
 * Sends a plain-text alert through an SMTP server with MailKit. One call connects, optionally
 * authenticates, sends and disconnects.
 */
using System;
using MailKit.Net.Smtp;
using MimeKit;
using System.Security;
using MailKit.Security;

namespace KVM.Utilities
{
    public static class Mail
    {
        private static SmtpClient client;

        public static void SendMail(String server, int port, String sourceMail, String targetMail, String pw, String message)
        {
            // Each call creates a fresh client and stores it in the static field, replacing the
            // previous one.
            client = new SmtpClient();
            MimeMessage mailmessage = new MimeMessage();
            mailmessage.Sender = new MailboxAddress("KVM Manager", sourceMail);
            mailmessage.Subject = "KVM Manager Alert";
            mailmessage.Body = new TextPart(MimeKit.Text.TextFormat.Plain)
            {
                Text = message
            };
            mailmessage.To.Add(new MailboxAddress("", targetMail));
            // StartTls requires the server to offer STARTTLS, or MailKit throws; all exceptions
            // reach the caller.
            client.Connect(server, port, SecureSocketOptions.StartTls);
            // A server that needs no login is given no password.
            if (!String.IsNullOrEmpty(pw))
                client.Authenticate(sourceMail, pw);
            client.Send(mailmessage);
            client.Disconnect(true);
        }
    }
}
