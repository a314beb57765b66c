// Stand-in for S22.Imap, which no registry serves: only what the client calls. The IMAP server is a
// folder: IMAP_STANDIN_ROOT/<host>/<user>/ holds the account's password in a file "password" and
// its messages as <uid>.eml, each with its attachments, in name order, as the files of a folder
// <uid>.attachments beside it. A wrong user or password raises InvalidCredentialsException.
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;

namespace S22.Imap
{
    public enum AuthMethod { Auto, Login, CRAMMD5, SaslOAuth }

    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }

    public class ImapClient : IDisposable
    {
        private readonly string _mailbox;

        public ImapClient(string hostname, int port, string username, string password, AuthMethod method, bool ssl)
        {
            var root = Environment.GetEnvironmentVariable("IMAP_STANDIN_ROOT");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(Path.Combine(root, hostname)))
                throw new IOException("No IMAP server at " + hostname + ":" + port);
            _mailbox = Path.Combine(root, hostname, username);
            var passwordFile = Path.Combine(_mailbox, "password");
            if (!File.Exists(passwordFile) || File.ReadAllText(passwordFile).Trim() != password)
                throw new InvalidCredentialsException("The server rejected the supplied credentials.");
        }

        /// <summary>The message of that uid, read from its .eml: its headers, a plain body and its attachments.</summary>
        public MailMessage GetMessage(uint uid, bool seen = true)
        {
            var file = Path.Combine(_mailbox, uid + ".eml");
            if (!File.Exists(file))
                throw new BadServerResponseException("No message with uid " + uid);
            var lines = File.ReadAllLines(file);
            var message = new MailMessage();
            var i = 0;
            for (; i < lines.Length && lines[i].Length > 0; i++)
            {
                var colon = lines[i].IndexOf(':');
                if (colon <= 0) continue;
                var name = lines[i].Substring(0, colon).Trim();
                var value = lines[i].Substring(colon + 1).Trim();
                switch (name.ToLowerInvariant())
                {
                    case "from": message.From = new MailAddress(value); break;
                    case "to": message.To.Add(value); break;
                    case "cc": message.CC.Add(value); break;
                    case "subject": message.Subject = value; break;
                    case "content-type":
                        message.IsBodyHtml = new ContentType(value).MediaType == "text/html"; break;
                    default: message.Headers.Add(name, value); break;
                }
            }
            message.Body = string.Join("\r\n", lines, Math.Min(i + 1, lines.Length), Math.Max(0, lines.Length - i - 1));
            var attachments = Path.Combine(_mailbox, uid + ".attachments");
            if (Directory.Exists(attachments))
                foreach (var path in Directory.GetFiles(attachments).OrderBy(p => p, StringComparer.Ordinal))
                    message.Attachments.Add(new Attachment(new MemoryStream(File.ReadAllBytes(path)), Path.GetFileName(path)));
            return message;
        }

        public void Dispose()
        {
        }
    }

    public class BadServerResponseException : Exception
    {
        public BadServerResponseException(string message) : base(message)
        {
        }
    }
}
