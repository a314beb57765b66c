/*
 * Runs OutlookConn.Program.Main in-process against a mailbox of plain files found through
 * OUTLOOK_MAILBOX. The mailbox has the folders Personal/Inbox and Personal/Sent and three .mail
 * files, each made of headers, a blank line and an HTML body. An .attachments folder sits beside
 * m2. Each command writes into a fresh output folder and is judged by its exit code and the files
 * it writes.
 */
using System;
using System.IO;
using Xunit;
using OutlookProgram = OutlookConn.Program;

namespace Tests.OutlookConn
{
    public class OutlookConnTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own output folder and
        /// mailbox.
        /// </summary>
        private readonly string _out = TempDir.Create();

        public OutlookConnTests()
        {
            var box = TempDir.Create();
            var inbox = Path.Combine(box, "Personal", "Inbox");
            Directory.CreateDirectory(Path.Combine(inbox, "m2.attachments"));
            Directory.CreateDirectory(Path.Combine(box, "Personal", "Sent"));
            File.WriteAllText(Path.Combine(inbox, "m1.mail"), "Subject: One\nFrom: a@mail.example.com\nTo: b@mail.example.com\nDate: 2024-03-01T10:00:00Z\n\n<p>first</p>");
            File.WriteAllText(Path.Combine(inbox, "m2.mail"), "Subject: Two\nFrom: e@mail.example.com\nTo: b@mail.example.com, c@mail.example.com\nCc: d@mail.example.com\nDate: 2024-03-02T11:30:00Z\n\n<p>second</p>");
            File.WriteAllText(Path.Combine(inbox, "m2.attachments", "a.pdf"), "pdf");
            File.WriteAllText(Path.Combine(inbox, "m2.attachments", "b.png"), "png");
            File.WriteAllText(Path.Combine(inbox, "m3.mail"), "Subject: Three\nFrom: f@mail.example.com\nDate: 2024-03-03T09:00:00Z\n\n<p>third</p>");
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", box);
        }

        [Fact]
        public void ExportMailListWritesAPageOfAFolder()
        {
            // With the last two arguments 1 and 1 the page holds only m2, the second mail, written
            // as store#path.
            Assert.Equal(0, OutlookProgram.Main(new[] { "ExportMailList", _out, "page.lst", "Personal/Inbox", "1", "1" }));
            Assert.Equal(new[] { "Personal#Personal/Inbox/m2.mail" }, File.ReadAllLines(Path.Combine(_out, "page.lst")));
        }

        [Fact]
        public void ExportMailMetaDataForListWritesMetadataBodyAndAttachments()
        {
            var list = Path.Combine(_out, "list.txt");
            // Each input line is id#store#path; the id names the output files, e.g. 7, 7.txt and
            // 7.2.b.png.
            File.WriteAllText(list, "7#Personal#Personal/Inbox/m2.mail\n8#Personal#Personal/Inbox/missing.mail\n");
            Assert.Equal(0, OutlookProgram.Main(new[] { "ExportMailMetaDataForList", list, _out }));
            var meta = File.ReadAllLines(Path.Combine(_out, "7"));
            // Line order: subject, m2's Date as Unix seconds (1709379000) three times, path, an
            // empty line, subject again, sender, To without spaces, Cc, folder path with a leading
            // slash, and attachments numbered from 1 joined by "?".
            Assert.Equal(new[] { "Two", "1709379000", "1709379000", "1709379000", "Personal/Inbox/m2.mail", "", "Two",
                "e@mail.example.com", "b@mail.example.com,c@mail.example.com", "d@mail.example.com", "/Personal/Personal/Inbox", "1.a.pdf?2.b.png" }, meta);
            Assert.Equal("<p>second</p>", File.ReadAllText(Path.Combine(_out, "7.txt")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(_out, "7.2.b.png")));
            // The missing mail with id 8 gets no file, yet the command still exits 0.
            Assert.False(File.Exists(Path.Combine(_out, "8")));
        }

        [Fact]
        public void ExportMailBodyAndOneAttachment()
        {
            Assert.Equal(0, OutlookProgram.Main(new[] { "ExportMailBody", _out, "3", "Personal", "Personal/Inbox/m1.mail" }));
            Assert.Equal("<p>first</p>", File.ReadAllText(Path.Combine(_out, "3.txt")));
            // The last argument picks attachment 1, a.pdf, saved as 9.1.a.pdf.
            Assert.Equal(0, OutlookProgram.Main(new[] { "ExportAttachmentFile", _out, "9", "Personal", "Personal/Inbox/m2.mail", "1" }));
            Assert.Equal("pdf", File.ReadAllText(Path.Combine(_out, "9.1.a.pdf")));
        }

        [Fact]
        public void ABadCommandOrAMissingMailExitsNonZero()
        {
            // An unknown command or no arguments exits 2; a missing mail or the non-numeric id "x"
            // exits 1.
            Assert.Equal(2, OutlookProgram.Main(new[] { "ExportEverything", _out }));
            Assert.Equal(2, OutlookProgram.Main(new string[0]));
            Assert.Equal(1, OutlookProgram.Main(new[] { "ExportMailMetaData", _out, "1", "Personal", "Personal/Inbox/none.mail" }));
            Assert.Equal(1, OutlookProgram.Main(new[] { "ExportMailBody", _out, "x", "Personal", "Personal/Inbox/m1.mail" }));
        }
    }
}
