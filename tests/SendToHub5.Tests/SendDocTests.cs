/*
 * Exercises the SendDoc dialog against the TPC server whose files lie under Ui.Root, judging each
 * case by the files in its mailq folder. A good send runs through Ui.RunToOk and must leave the
 * document, a .sub subject file and a .ok file under one queued name. The failure cases count the
 * queue's files before and after, since a refused send must add none. Invalid arguments make the
 * SendDoc constructor throw after it shows a message box, which Ui.CloseMessageBox closes and
 * reads.
 */
using System;
using System.IO;
using System.Linq;
using Server;
using Xunit;

namespace SendToHub5.Tests
{
    /// <summary>
    /// A document sent to the stand-in's mail queue, and SendDoc's validation.
    /// </summary>
    public class SendDocTests
    {
        /// <summary>
        /// With no TPC_ROOT set, Path.Combine gets an empty first part and this becomes the
        /// relative path "mailq".
        /// </summary>
        private static readonly string MailQ = Path.Combine(Ui.Root ?? "", "mailq");

        /// <summary>
        /// Each document gets its own new temporary folder, so no two tests share a file.
        /// </summary>
        private static string NewDocument()
        {
            string document = Path.Combine(Ui.NewFolder(), "report.pdf");
            File.WriteAllText(document, "%PDF-1.4 daily report");
            return document;
        }

        [Fact]
        public void SendsTheDocumentSubjectAndOkFiles_ToTheMailQueue()
        {
            string document = NewDocument();
            // Passing true also makes RunToOk check that OK and Cancel lie fully in view.
            string status = Ui.RunToOk(new SendDoc(Ui.Tpc, document, "j.smith", "Default", "Drilling", "Daily_Report", Ui.Alpha.starttime, Ui.Alpha.wellID, "application/pdf"), true);

            Assert.StartsWith("Finished sending the file.", status);
            // Single throws unless exactly one M_*.sub file is queued; the document itself is
            // stored under that name with no extension.
            string name = Path.GetFileNameWithoutExtension(Directory.GetFiles(MailQ, "M_*.sub").Single());
            Assert.Equal("%PDF-1.4 daily report", File.ReadAllText(Path.Combine(MailQ, name)));
            Assert.EndsWith("S2H", File.ReadAllText(Path.Combine(MailQ, name + ".ok")));
            string subject = File.ReadAllText(Path.Combine(MailQ, name + ".sub"));
            // Header lines are joined by "\n", and the operator and well name here come from the
            // well information call.
            Assert.StartsWith("SUBJECT: PSIFILE Drilling JB-2026-114\nX-PSI-OPERATOR: Prairie Energy\n", subject);
            Assert.Contains("X-PSI-WELLNAME: Alpha 4-12\nX-PSI-DOC-TITLE: Daily_Report\nX-PSI-DOC-SENDER: j.smith\n", subject);
            Assert.EndsWith("report.pdf\nX-PSI-MIME-TYPE: application/pdf\n", subject);
            // With the access argument "Default", no access header is written.
            Assert.DoesNotContain("X-PSI-DOC-ACCESS", subject);
        }

        /// <summary>
        /// No server answers on 127.0.0.3, so the well's header lines can't be had.
        /// </summary>
        [Fact]
        public void AFailedWellInformationCall_IsReported_AndNothingIsSent()
        {
            string document = NewDocument();
            // Every file in the queue is counted, so any file the failed send adds shows up.
            int queued = Directory.GetFiles(MailQ).Length;
            string status = Ui.RunToOk(new SendDoc(new TpcServer("127.0.0.3"), document, "j.smith", "Default", "Drilling", "Daily_Report", Ui.Alpha.starttime, Ui.Alpha.wellID, "application/pdf"));

            Assert.StartsWith("There was an error sending the file to the TPC.", status);
            Assert.Equal(queued, Directory.GetFiles(MailQ).Length);
        }

        [Fact]
        public void AnInvalidTitle_StopsItBeforeAnythingIsSent()
        {
            string document = NewDocument();
            int queued = Directory.GetFiles(MailQ).Length;
            // ThrowsAny runs the constructor while the message box is open, and CloseMessageBox's
            // timer closes that box so the constructor can go on to throw.
            string message = Ui.CloseMessageBox(() => Assert.ThrowsAny<Exception>(() =>
                new SendDoc(Ui.Tpc, document, "j.smith", "Default", "Drilling", "Daily Report", Ui.Alpha.starttime, Ui.Alpha.wellID, "application/pdf")));

            Assert.Contains("single word with no spaces", message);
            // Only the title is wrong here, so no file error may appear alongside it.
            Assert.DoesNotContain("No File specified", message);
            Assert.Equal(queued, Directory.GetFiles(MailQ).Length);
        }

        [Fact]
        public void Validation_ShowsEveryErrorAtOnce()
        {
            string message = Ui.CloseMessageBox(() => Assert.ThrowsAny<Exception>(() =>
                new SendDoc(Ui.Tpc, "", "j smith", "Default", "Drilling", "", Ui.Alpha.starttime, Ui.Alpha.wellID, "application/pdf")));

            // The empty title must fail both the missing-title check and the allowed-characters
            // check.
            foreach (string error in new[] { "No File specified", "does not exist", "No document title", "Document Title can only", "senders name" })
            {
                Assert.Contains(error, message);
            }
        }
    }
}
