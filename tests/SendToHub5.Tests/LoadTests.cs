/*
 * Builds the main window and the two info loaders against the server at Ui.Tpc, then checks the
 * wells, traces and unit setting each ends up with. The loaders report completion through events.
 * The tests therefore count the callbacks on CountdownEvents and wait with a timeout, while the
 * main window test pumps messages until its lists fill. Private controls and methods are reached
 * by reflection through Ui.Field and Ui.Call.
 */
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SendToHub5.Tests
{
    /// <summary>
    /// The main window and the two loaders against the stand-in.
    /// </summary>
    public class LoadTests
    {
        [Fact]
        public void MainWindow_ListsWellsAndTraces_AndNeedsAWellForItsJobs()
        {
            MainFormUI main = new MainFormUI();
            ComboBox wells = Ui.Field<ComboBox>(main, "cbWell");
            CheckedListBox traces = Ui.Field<CheckedListBox>(main, "clbTraces");
            Label status = Ui.Field<Label>(main, "l_Status");
            // Waits until both lists are full and the status label has text before asserting
            // anything.
            Ui.Pump(main, () => wells.Items.Count == 3 && traces.Items.Count == 4 && status.Text != "");

            Assert.Equal(new[] { "Alpha 4-12", "Bravo 7-30", "Charlie 1-5" }, wells.Items.Cast<WellInfo>().Select(w => w.wellName));
            Assert.Equal(new[] { "ROP", "Hookload", "WOB", "Total Gas" }, traces.Items.Cast<EDRTrace>().Select(t => t.traceLabel));
            Assert.Equal("Units: imperial", status.Text);
            // Once the window has loaded, the static MainFormUI.TRACES holds all four traces.
            // GetEDRDataTests overwrites it for its own tests.
            Assert.Equal(4, MainFormUI.TRACES.Count);

            // With no well chosen, Get Data sets the status to ask for a well.
            Ui.Field<Button>(main, "bGetData").PerformClick();
            Assert.Equal("Please select a well first.", status.Text);
            main.Close();
        }

        /// <summary>
        /// Two listeners on each event are both told, and a second load replaces the lists.
        /// </summary>
        [Fact]
        public void LoadEDRInfo_LoadsWellsTracesAndUnits()
        {
            LoadEDRInfo load = new LoadEDRInfo();
            // Each count starts at 2, one per listener added below, so Wait succeeds only after
            // both handlers have run.
            CountdownEvent wells = new CountdownEvent(2), traces = new CountdownEvent(2);
            for (int listener = 0; listener < 2; listener++)
            {
                load.WellDownloadFinishedEvent += (s, e) => wells.Signal();
                load.TraceDownloadFinishedEvent += (s, e) => traces.Signal();
            }
            // Reset returns each count to 2 for the second round. Three wells, not six, afterwards
            // shows that the second load replaced the lists.
            for (int round = 0; round < 2; round++)
            {
                wells.Reset();
                traces.Reset();
                load.StartWellDownload();
                load.StartTraceDownload();
                Assert.True(wells.Wait(10000) && traces.Wait(10000));
            }

            WellInfo bravo = (WellInfo)load.Wells[1];
            Assert.Equal(3, load.Wells.Count);
            // The second well's id, guid, start time and operator, in server order.
            Assert.Equal(new[] { "2", "b91f6c47-5d2e-4a03-8e7c-93a0d4f2e612", "20261120060000", "Kestrel Resources" },
                new[] { bravo.wellID, bravo.guid, bravo.starttime, bravo.wellOperator });
            // Units come from each trace's view unit; ROP in ft_per_hr leaves Metric false.
            Assert.Equal(new[] { "ft_per_hr", "klb", "klb", "units" }, load.Traces.Cast<EDRTrace>().Select(t => t.Units));
            Assert.False(load.Metric);
        }

        /// <summary>
        /// Two listeners on each event are both told, and a second load replaces the lists.
        /// </summary>
        [Fact]
        public void LoadEDRInfoLegacy_LoadsNamesThenHeadersAndTraces()
        {
            LoadEDRInfoLegacy load = new LoadEDRInfoLegacy();
            CountdownEvent names = new CountdownEvent(2), details = new CountdownEvent(2), traces = new CountdownEvent(2);
            string[] namesFirst = null;
            for (int listener = 0; listener < 2; listener++)
            {
                // Keeps the list carried by the names event itself, to check that the names arrive
                // in server order before the headers event.
                load.CurrentWellDownloadFinishedEvent += (s, e) => { namesFirst = e.Wells.Cast<WellInfo>().Select(w => w.wellName).ToArray(); names.Signal(); };
                load.WellDownloadFinishedEvent += (s, e) => details.Signal();
                load.TraceDownloadFinishedEvent += (s, e) => traces.Signal();
            }
            for (int round = 0; round < 2; round++)
            {
                names.Reset();
                details.Reset();
                traces.Reset();
                load.StartWellDownload();
                load.StartTraceDownload();
                Assert.True(names.Wait(10000) && details.Wait(10000) && traces.Wait(10000));
            }

            Assert.Equal(new[] { "Alpha 4-12", "Bravo 7-30", "Charlie 1-5" }, namesFirst);
            WellInfo bravo = (WellInfo)load.Wells[1];
            // The legacy path also fills rigNum, from the well's header.
            Assert.Equal(new[] { "2", "b91f6c47-5d2e-4a03-8e7c-93a0d4f2e612", "20261120060000", "Kestrel Resources", "Rig 31" },
                new[] { bravo.wellID, bravo.guid, bravo.starttime, bravo.wellOperator, bravo.rigNum });
            // Each legacy trace pairs its id with its label as the server lists them, ids 1 to 4.
            Assert.Equal(new[] { "1:ROP", "2:Hookload", "3:WOB", "4:Total Gas" }, load.Traces.Cast<EDRTrace>().Select(t => t.traceID + ":" + t.traceLabel));
            Assert.False(load.Metric);
        }

        [Fact]
        public void IsMetric_BothLoaders_OnlyFeetMeansImperial()
        {
            LoadEDRInfo load = new LoadEDRInfo();
            load.Traces = new ArrayList { new EDRTrace("1", "ROP", false) { Units = "m_per_hr" } };
            // The instance isMetric reads Traces; a single trace in m_per_hr makes it metric.
            Assert.True((bool)Ui.Call(typeof(LoadEDRInfo), load, "isMetric"));

            // The legacy isMetric takes the raw reply and reads its #METRIC line: "no" gives false
            // and "yes" gives true.
            Assert.False((bool)Ui.Call(typeof(LoadEDRInfoLegacy), null, "isMetric", "#METRIC:no\n@1WELL LIST\n"));
            Assert.True((bool)Ui.Call(typeof(LoadEDRInfoLegacy), null, "isMetric", "#METRIC:yes\n@1WELL LIST\n"));
        }
    }
}
