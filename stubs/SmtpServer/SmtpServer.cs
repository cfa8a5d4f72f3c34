// Stands in for the mail server that the settings name (SMTPServer, SMTPPort) for the test mail of
// KVM.Utilities.Mail: an SMTP server on 127.0.0.1 that speaks EHLO, STARTTLS (with the certificate
// for localhost that .ci/run makes and trusts on the machine), AUTH PLAIN after STARTTLS, MAIL FROM,
// RCPT TO, DATA, RSET, NOOP and QUIT, and hands each message it receives to its caller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace KVM.Stubs
{
    /// <summary>
    /// A message as the server received it: the login of its session (null without AUTH), the
    /// envelope and the text after DATA.
    /// </summary>
    public sealed class ReceivedMail
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string MailFrom { get; set; }
        public List<string> Recipients { get; } = new List<string>();
        public string Data { get; set; }
    }

    /// <summary>
    /// Listens on 127.0.0.1 at a free port from construction until Dispose.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        /// <summary>
        /// Where .ci/run puts the certificate (localhost.crt) and its key (localhost.key).
        /// </summary>
        public const string CertificateFolder = "/usr/local/share/kvm-smtp-stub";

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 _certificate;
        private readonly TaskCompletionSource<ReceivedMail> _firstMail =
            new TaskCompletionSource<ReceivedMail>(TaskCreationOptions.RunContinuationsAsynchronously);

        public SmtpServer()
        {
            _certificate = X509Certificate2.CreateFromPemFile(Path.Combine(CertificateFolder, "localhost.crt"),
                Path.Combine(CertificateFolder, "localhost.key"));
            _listener.Start();
            Task.Run(AcceptAsync);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Completes with the first message the server accepts.
        /// </summary>
        public Task<ReceivedMail> FirstMail => _firstMail.Task;

        public void Dispose()
        {
            _listener.Stop();
            _certificate.Dispose();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                bool secure = false;
                var reader = new StreamReader(stream, Encoding.ASCII);
                ReceivedMail mail = new ReceivedMail();
                string[] login = null;
                await ReplyAsync(stream, "220 localhost SMTP stand-in ready");
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    switch (verb)
                    {
                        case "EHLO":
                        case "HELO":
                            await ReplyAsync(stream, secure ? "250-localhost\r\n250 AUTH PLAIN" : "250-localhost\r\n250 STARTTLS");
                            break;
                        case "STARTTLS":
                            await ReplyAsync(stream, "220 Go ahead");
                            var ssl = new SslStream(stream);
                            await ssl.AuthenticateAsServerAsync(_certificate);
                            stream = ssl;
                            reader = new StreamReader(ssl, Encoding.ASCII);
                            secure = true;
                            mail = new ReceivedMail();
                            break;
                        case "AUTH":
                            // PLAIN: base64 of "authorization id NUL user NUL password", on the line
                            // or after an empty 334 challenge.
                            string[] words = line.Split(' ');
                            if (!secure || words.Length < 2 || words[1].ToUpperInvariant() != "PLAIN")
                            {
                                await ReplyAsync(stream, "504 Unrecognized authentication type");
                                break;
                            }
                            if (words.Length < 3)
                            {
                                await ReplyAsync(stream, "334 ");
                                words = new[] { "", "", await reader.ReadLineAsync() };
                            }
                            login = Encoding.UTF8.GetString(Convert.FromBase64String(words[2])).Split('\0');
                            await ReplyAsync(stream, "235 Authentication successful");
                            break;
                        case "MAIL":
                        case "RCPT":
                        case "DATA":
                            if (!secure)
                            {
                                await ReplyAsync(stream, "530 Must issue a STARTTLS command first");
                            }
                            else if (verb == "MAIL")
                            {
                                mail.MailFrom = Address(line);
                                await ReplyAsync(stream, "250 OK");
                            }
                            else if (verb == "RCPT")
                            {
                                mail.Recipients.Add(Address(line));
                                await ReplyAsync(stream, "250 OK");
                            }
                            else if (mail.MailFrom == null || mail.Recipients.Count == 0)
                            {
                                await ReplyAsync(stream, "503 Need MAIL and RCPT first");
                            }
                            else
                            {
                                await ReplyAsync(stream, "354 End data with <CR><LF>.<CR><LF>");
                                mail.Data = await ReadDataAsync(reader);
                                mail.User = login?[1];
                                mail.Password = login?[2];
                                await ReplyAsync(stream, "250 OK");
                                _firstMail.TrySetResult(mail);
                                mail = new ReceivedMail();
                            }
                            break;
                        case "RSET":
                            mail = new ReceivedMail();
                            await ReplyAsync(stream, "250 OK");
                            break;
                        case "NOOP":
                            await ReplyAsync(stream, "250 OK");
                            break;
                        case "QUIT":
                            await ReplyAsync(stream, "221 Bye");
                            return;
                        default:
                            await ReplyAsync(stream, "502 Command not implemented");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The lines up to the lone ".", with the leading dot of dot-stuffed lines taken off.
        /// </summary>
        private static async Task<string> ReadDataAsync(StreamReader reader)
        {
            var data = new StringBuilder();
            string line;
            while ((line = await reader.ReadLineAsync()) != null && line != ".")
            {
                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
            }
            return data.ToString();
        }

        /// <summary>
        /// The address between the angle brackets of "MAIL FROM:&lt;a&gt;" or "RCPT TO:&lt;a&gt;".
        /// </summary>
        private static string Address(string line)
        {
            int start = line.IndexOf('<');
            int end = line.IndexOf('>', start + 1);
            return start < 0 || end < 0 ? "" : line.Substring(start + 1, end - start - 1);
        }

        private static async Task ReplyAsync(Stream stream, string reply)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
            await stream.WriteAsync(bytes, 0, bytes.Length);
            await stream.FlushAsync();
        }
    }
}
