using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Server;
using Server.Well;
using Xunit;

namespace SendToHub5.Tests
{
    /// <summary>
    /// The Server library's web, FTP and share calls, and the single-well parser.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// A server on 127.0.0.2:80 that takes the connection and never answers.
        /// </summary>
        private static TcpListener SilentServer()
        {
            // The test never writes to an accepted socket, so an HTTP client connected here waits
            // for a reply that never comes.
            TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 80);
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Ten calls at once on one Web, each with a progress handler, in twenty rounds: one call's
        /// cleanup must not break another's progress or completion.
        /// </summary>
        [Fact]
        public void Web_AsyncCall_CompletesWithTheReply()
        {
            for (int round = 0; round < 20; round++)
            {
                string[] results = new string[10];
                CountdownEvent done = new CountdownEvent(results.Length);
                for (int i = 0; i < results.Length; i++)
                {
                    // Copying i gives each lambda its own slot; capturing i directly would see 10
                    // once the loop ends and write outside the array.
                    int call = i;
                    // The first handler records the result and signals completion; the second is
                    // an empty progress handler, present so that progress is reported during the
                    // call.
                    Ui.Tpc.Web.callCgiAsync("/cgi-bin/tracelist.cgi", "", (s, e) => { results[call] = e.Result; done.Signal(); }, (s, e) => { });
                }

                // Wait gives up after 10000 ms and returns false if any of the ten calls never
                // signalled.
                Assert.True(done.Wait(10000));
                foreach (string result in results)
                    Assert.Contains("<trace><traceid>4</traceid><name>Total Gas</name><viewunit>units</viewunit></trace>", result);
            }
        }

        [Fact]
        public void Web_CancelAsync_DropsTheConnection_AndNeverCompletesWithAReply()
        {
            TcpListener listener = SilentServer();
            try
            {
                // The flag starts true, so a handler that never runs passes; a handler that does
                // run must report Cancelled.
                bool cancelledOrUnfinished = true;
                TpcServer tpc = new TpcServer("127.0.0.2");
                // The returned Guid is what cancelCgiAsync needs to pick out this call.
                Guid call = tpc.Web.callCgiAsync("/cgi-bin/welllist.cgi", "", (s, e) => cancelledOrUnfinished = e.Cancelled, null);
                Socket connection = listener.AcceptSocket();
                connection.ReceiveTimeout = 10000;
                // Receiving some bytes shows the request arrived before the cancel is sent.
                Assert.True(connection.Receive(new byte[4096]) > 0);

                tpc.Web.cancelCgiAsync(call);

                // Receive returns 0 only when the client has closed the connection; if it had not,
                // the 10-second receive timeout would throw.
                Assert.Equal(0, connection.Receive(new byte[4096]));
                // The pause gives a late completion handler time to run and overwrite the flag.
                Thread.Sleep(200);
                Assert.True(cancelledOrUnfinished);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Web_CallCgi_TimesOutOnASilentServer_AndStatusIsChecked()
        {
            TpcServer tpc = new TpcServer("127.0.0.1");
            // A missing script throws a WebException instead of returning an error status code.
            Assert.Throws<WebException>(() => tpc.Web.getStatusCode("/cgi-bin/nosuch.cgi"));
            Assert.Equal(HttpStatusCode.OK, tpc.Web.getStatusCode("/cgi-bin/welllist.cgi"));
            TcpListener listener = SilentServer();
            try
            {
                // Given a timeout argument of 1000, the call against the silent listener fails
                // with Timeout status instead of waiting for ever.
                WebException error = Assert.Throws<WebException>(() => new TpcServer("127.0.0.2").Web.callCgi("/cgi-bin/welllist.cgi", "", 1000));
                Assert.Equal(WebExceptionStatus.Timeout, error.Status);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Ftp_UploadsRelativeAndAbsolute_AndDownloads()
        {
            string folder = Ui.NewFolder();
            string local = Path.Combine(folder, "up.txt");
            File.WriteAllText(local, "drilling report");
            // A fresh name means files left from earlier runs can't satisfy the checks.
            string name = Guid.NewGuid().ToString("N");

            Ui.Tpc.Ftp.SendFile(local, "/data/" + name + ".rel");
            Ui.Tpc.Ftp.SendFile(local, "/data/" + name + ".abs", true);
            Ui.Tpc.Ftp.GetFile("/data/" + name + ".abs", Path.Combine(folder, "down.txt"));

            // Both upload forms must land in the data folder under Ui.Root.
            Assert.Equal("drilling report", File.ReadAllText(Path.Combine(Ui.Root, "data", name + ".rel")));
            Assert.Equal("drilling report", File.ReadAllText(Path.Combine(Ui.Root, "data", name + ".abs")));
            Assert.Equal("drilling report", File.ReadAllText(Path.Combine(folder, "down.txt")));
        }

        [Fact]
        public void Samba_CopiesFromTheServersShare()
        {
            string share = Ui.NewFolder();
            File.WriteAllText(Path.Combine(share, "well.xml"), "<well/>");
            string local = Path.Combine(Ui.NewFolder(), "well.xml");

            // The host name "tmp" and the new folder's name as the share path lead the copy to the
            // folder just created under the system temp directory.
            new TpcServer("tmp").File.Copy(@"\" + Path.GetFileName(share) + @"\well.xml", local);

            Assert.Equal("<well/>", File.ReadAllText(local));
        }

        [Fact]
        public void ParseSingleWellXml_SkipsWhatPrecedesTheXml()
        {
            // The reply starts with "OK" and a blank line before the XML, which the parser must
            // skip.
            WellObject well = Server.Well.WellInfo.parseSingleWellXml("OK\r\n\r\n<well-information><well><contractor>Northgate Drilling</contractor>"
                + "<operator>Prairie Energy</operator><rignamenum>Rig 31</rignamenum><starttime>20261201060000</starttime></well></well-information>");

            // Waterdepth has no element in the input, so it reads as an empty string.
            Assert.Equal(new[] { "Northgate Drilling", "Prairie Energy", "Rig 31", "20261201060000", "" },
                new[] { well.Contractor, well.Operator, well.RigNumber, well.Starttime, well.Waterdepth });
        }
    }
}
