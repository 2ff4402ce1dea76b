/*
 * Checks EmailUtil against a local aiosmtpd server that the class fixture starts once and stops
 * after the class. The server stores each message in a maildir and adds X-MailFrom and X-RcptTo
 * headers from the SMTP envelope, which is how blind-copy recipients become visible. The static
 * _sent counts the messages so far, so each Receive waits for one more file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DrariLin.Core.Util;
using Xunit;

namespace DrariLin.Tests
{
    /// <summary>Debian's aiosmtpd on the port of the config, keeping what it receives in a maildir.</summary>
    public sealed class SmtpServer : IDisposable
    {
        private readonly Process _process;
        public readonly string Mailbox = Path.Combine(Path.GetTempPath(), "drarilin-mail-" + Guid.NewGuid());

        public SmtpServer()
        {
            // A parameterless SmtpClient reads host and port from the application's mail settings,
            // so the server listens where the configuration points.
            var client = new SmtpClient();
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l " + client.Host + ":" + client.Port + " -c aiosmtpd.handlers.Mailbox " + Mailbox) { UseShellExecute = false });
            // Polls the port up to 100 times, 100 ms apart, about ten seconds, and returns once a
            // connection succeeds.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient(client.Host, client.Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Waits for the next message; gives its headers and its decoded body.</summary>
        public Tuple<string, string> Receive(int count)
        {
            string folder = Path.Combine(Mailbox, "new");
            // Waits up to about ten seconds for the new folder to hold at least count files, then
            // reads the newest by write time, ties broken by file name.
            for (int i = 0; i < 100 && (!Directory.Exists(folder) || Directory.GetFiles(folder).Length < count); i++)
            {
                Thread.Sleep(100);
            }
            string text = File.ReadAllText(Directory.GetFiles(folder).OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f).Last());
            // The first blank line, two newline characters, ends the headers. A base64 body is
            // decoded as UTF-8 so the Vietnamese text compares directly.
            int split = text.IndexOf("\n\n", StringComparison.Ordinal);
            string headers = text.Substring(0, split), body = text.Substring(split + 2).Trim();
            if (headers.Contains("Content-Transfer-Encoding: base64"))
            {
                body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
            }
            return Tuple.Create(headers, body);
        }

        public void Dispose()
        {
            _process.Kill();
            Directory.Delete(Mailbox, true);
        }
    }

    public class EmailTests : IClassFixture<SmtpServer>
    {
        private readonly SmtpServer _server;
        private static int _sent;

        public EmailTests(SmtpServer server)
        {
            _server = server;
        }

        [Fact]
        public void SendDeliversWithCopiesAndBlindCopies()
        {
            new EmailUtil().Send("from@example.org", "to@example.org", "Hop ho", "Xin chào cả họ",
                new[] { "cc@example.org" }, new[] { "bcc@example.org" });
            var mail = _server.Receive(++_sent);
            Assert.Contains("X-RcptTo: to@example.org, cc@example.org, bcc@example.org", mail.Item1);
            Assert.Contains("Cc: cc@example.org", mail.Item1);
            Assert.DoesNotContain("Bcc:", mail.Item1);
            Assert.Contains("Subject: Hop ho", mail.Item1);
            Assert.Equal("Xin chào cả họ", mail.Item2);

            new EmailUtil().Send("from@example.org", "one@example.org", "Short", "Body");
            mail = _server.Receive(++_sent);
            // Without copies the recipient header holds one address and comes last among the
            // headers.
            Assert.EndsWith("X-RcptTo: one@example.org", mail.Item1);
            Assert.Equal("Body", mail.Item2);
        }

        [Fact]
        public void SendEmailSendsFromTheEmailSetting()
        {
            EmailUtil.SendEmail("Thong bao", "Gia pha", "<p>Họp họ</p>", new[] { "a@example.org" }, new[] { "b@example.org" }, new string[0]);
            var mail = _server.Receive(++_sent);
            Assert.Contains("X-MailFrom: giapha@example.org", mail.Item1);
            Assert.Contains("X-RcptTo: a@example.org, b@example.org", mail.Item1);
            Assert.Contains("Content-Type: text/html", mail.Item1);
            Assert.Equal("<p>Họp họ</p>", mail.Item2);
        }
    }
}
