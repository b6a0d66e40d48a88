/*
 * Fetches tour sheets day by day through GetETS30 run inside a ProgressUI and checks the files it
 * saves. It also calls ValidateResults by reflection, with no instance, on sample replies.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using SendToHub5.UI;
using Xunit;

namespace SendToHub5.Tests
{
    /// <summary>
    /// ETS 3.0 tour sheets, run in a ProgressUI as the main window runs them.
    /// </summary>
    public class GetETS30Tests
    {
        [Fact]
        public void SavesAFileForEachDayWithATourSheet_UnderTheWellsFolder()
        {
            string folder = Ui.NewFolder();
            GetETS30 getETS = new GetETS30(new DateTime(2026, 11, 30), new DateTime(2026, 12, 3), folder, Ui.Alpha, Ui.Tpc);
            ProgressUI progress = new ProgressUI(getETS);
            progress.UserCanceledEvent += getETS.UserCanceled;
            // Of 30 November to 3 December, only 1 and 2 December leave files, so a day without a
            // sheet saves nothing. Files are named yyyy-MM-dd.xml, in a folder named after the
            // well.
            Ui.RunToOk(progress, true);

            string wellFolder = Path.Combine(folder, "Alpha 4-12");
            Assert.Equal(new[] { "2026-12-01.xml", "2026-12-02.xml" }, Directory.GetFiles(wellFolder).Select(Path.GetFileName).OrderBy(n => n));
            XmlDocument sheet = new XmlDocument();
            sheet.Load(Path.Combine(wellFolder, "2026-12-02.xml"));
            Assert.Equal("2026-12-02", sheet.DocumentElement.GetAttribute("date"));
        }

        [Fact]
        public void ValidateResults_NeedsTheOkStatusAndXml()
        {
            Func<string, bool> validate = reply => (bool)Ui.Call(typeof(GetETS30), null, "ValidateResults", reply);

            // A reply passes only with an OK status line and well-formed XML after the blank line.
            // The second reply fails on its status; the third fails on its unclosed element.
            Assert.True(validate("OK Success\r\nContent\r\nVersion\r\n\r\n<toursheet/>"));
            Assert.False(validate("ERROR Failed\r\nContent\r\nVersion\r\n\r\n<toursheet/>"));
            Assert.False(validate("OK Success\r\nContent\r\nVersion\r\n\r\n<toursheet>"));
        }
    }
}
