/*
 * Runs GetEDRData and GetEDRData_Legacy to the end through Ui.RunToOk, then checks two things: the
 * status text each reports, and the file each writes. For that file it checks the header lines,
 * the column labels and the shape of each data row. The new-server tests share Run and Rows. Run
 * writes into a fresh folder and returns null when no file appeared. Rows returns the lines after
 * the column label line. The legacy tests read their files directly.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SendToHub5.Tests
{
    /// <summary>
    /// EDR data from a new server (GetEDRData) and from a legacy one (GetEDRData_Legacy).
    /// </summary>
    public class GetEDRDataTests
    {
        /// <summary>
        /// A data row is a date, a tab, a time, then one or more tab-led numbers with an optional
        /// minus and exactly two decimals, such as "2026-12-01\t06:10:00\t55.20\t12.00".
        /// </summary>
        private static readonly Regex Row = new Regex(@"^\d{4}-\d\d-\d\d\t\d\d:\d\d:\d\d(\t-?\d+\.\d\d)+$");

        public GetEDRDataTests()
        {
            // MainFormUI.TRACES is static, so each test resets it to ROP (id 1) and Total Gas (id
            // 4). Those are the ids Run asks for as "1,4", and the header assertions expect those
            // two labels.
            MainFormUI.TRACES = new ArrayList { new EDRTrace("1", "ROP", true), new EDRTrace("4", "Total Gas", true) };
        }

        private static string Run(WellInfo well, Const.DataType type, DateTime start, DateTime end, string interval, out string status)
        {
            string file = Path.Combine(Ui.NewFolder(), "edr.txt");
            status = Ui.RunToOk(new GetEDRData(Ui.Tpc, well, file, type, start, end, interval, "1,4"), true);
            // Gives null rather than an empty string when the run wrote no file, which the
            // no-samples test relies on.
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        private static string[] Rows(string text)
        {
            // 25 is the length of the label line "DATE\tTIME\tROP\tTotal Gas\t\n"
            // (4+1+4+1+3+1+9+1+1), so the text starts at the first data row. Trimming the trailing
            // newline keeps Split from adding an empty last entry.
            return text.Substring(text.IndexOf("DATE\tTIME\tROP\tTotal Gas\t\n") + 25).TrimEnd('\n').Split('\n');
        }

        [Fact]
        public void Depth_WritesHeaderWithJobName_LabelsAndRows()
        {
            string status;
            string text = Run(Ui.Alpha, Const.DataType.DEPTH, Ui.Utc(2026, 12, 1, 6), Ui.Utc(2026, 12, 1, 12), "50", out status);

            Assert.Equal("Finished retrieving Depth Data", status);
            Assert.StartsWith("Jaldarel PENLESS Drilling Recorder\nWELL: JB-2026-114\n", text);
            Assert.Contains("\nDEPTH PER SAMPLE: 50\n\nDATE\tTIME\tROP\tTotal Gas\t\n", text);
            Assert.True(Rows(text).Length > 3 && Rows(text).All(Row.IsMatch), text);
        }

        [Fact]
        public void Time_WritesARowAPeriod_AndTheHoursBetweenFirstAndLast()
        {
            string status;
            string text = Run(Ui.Alpha, Const.DataType.TIME, Ui.Utc(2026, 12, 1, 6), Ui.Utc(2026, 12, 1, 7), "600", out status);

            Assert.Equal("Finished retrieving Time Data", status);
            // One hour at 600 seconds gives rows at 06:00, 06:10 … 06:50. The HOURS line covers
            // first to last row, 3000 seconds, so 0.83.
            Assert.Contains("\nHOURS: 0.83\nSECONDS PER SAMPLE: 600\n\n", text);
            Assert.Equal(6, Rows(text).Length);
            Assert.All(Rows(text), r => Assert.Matches(Row, r));
        }

        [Fact]
        public void Format_RopGasHasNoHeader_AndAWellWithNoJobNameIsNamed()
        {
            string status;
            string rop = Run(Ui.Alpha, Const.DataType.ROP_GAS, Ui.Utc(2026, 12, 1, 6), Ui.Utc(2026, 12, 1, 12), "50", out status);
            // The ROP/gas format starts straight at the label line, with no recorder or well
            // header.
            Assert.StartsWith("DATE\tTIME\tROP\tTotal Gas\t\n", rop);

            string bravo = Run(Ui.Bravo, Const.DataType.DEPTH, Ui.Utc(2026, 11, 20, 6), Ui.Utc(2026, 11, 20, 12), "50", out status);
            // Bravo's header shows its well name where Alpha's shows its job name.
            Assert.StartsWith("Jaldarel PENLESS Drilling Recorder\nWELL: Bravo 7-30\n", bravo);
        }

        [Fact]
        public void NoSamplesInTheWindow_SaysSoAndWritesNothing()
        {
            string status;
            // A window with no samples gives this status, and Run returns null because no file was
            // written.
            string text = Run(Ui.Alpha, Const.DataType.DEPTH, Ui.Utc(2025, 1, 1, 6), Ui.Utc(2025, 1, 1, 12), "50", out status);

            Assert.Equal("There is no data for that time period.", status);
            Assert.Null(text);
        }

        [Fact]
        public void Legacy_FetchesTheServersFileByFtp_ToTheChosenName()
        {
            string file = Path.Combine(Ui.NewFolder(), "legacy.txt");
            string status = Ui.RunToOk(new GetEDRData_Legacy(Ui.Tpc, file, Const.DataType.TIME, Ui.Utc(2026, 12, 1, 6), "2", "900", "1,2", ""), true);

            // The legacy status ends in a full stop, unlike GetEDRData's.
            Assert.Equal("Finished retrieving Time Data.", status);
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("TIME\tDEPTH\tROP\tHookload", lines[0]);
            // One column line (TIME, DEPTH, then the names of traces 1 and 2) followed by eight
            // data rows.
            Assert.Equal(9, lines.Length);
        }

        [Fact]
        public void Legacy_AnEmptyFileMeansNoData_AndLeavesNoFile()
        {
            string file = Path.Combine(Ui.NewFolder(), "legacy.txt");
            string status = Ui.RunToOk(new GetEDRData_Legacy(Ui.Tpc, file, Const.DataType.DEPTH, Ui.Utc(2025, 1, 1, 6), "2", "10", "1", ""), true);

            // This legacy message capitalises "Time", and the chosen path is left without a file.
            Assert.Equal("There is no data for that Time period.", status);
            Assert.False(File.Exists(file));
        }
    }
}
