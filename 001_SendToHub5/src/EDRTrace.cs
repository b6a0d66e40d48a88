/*
 * Holds one trace's ID, label, units and checked state; the main window lists it by traceLabel
 * and, for Get Data, sends its traceID.
 */
namespace SendToHub5
{
    /// <summary>
    /// One trace of the server's trace list. The fields start as "", since the parsers test them
    /// with Equals("").
    /// </summary>
    public class EDRTrace
    {
        private string _traceID;
        private string _traceLabel;
        private string _units;
        private bool _selected;

        public EDRTrace()
        {
            _traceID = "";
            _traceLabel = "";
            _units = "";
        }

        /// <summary>
        /// Chaining to this() first sets Units to "", so a trace built here starts with an empty
        /// unit string rather than null.
        /// </summary>
        public EDRTrace(string traceID, string traceLabel, bool selected) : this()
        {
            _traceID = traceID;
            _traceLabel = traceLabel;
            _selected = selected;
        }

        public string traceID
        {
            get { return _traceID; }
            set { _traceID = value; }
        }

        public string traceLabel
        {
            get { return _traceLabel; }
            set { _traceLabel = value; }
        }

        public string Units
        {
            get { return _units; }
            set { _units = value; }
        }

        /// <summary>
        /// Selected only sets the starting check in the main window's trace list; checking a box
        /// there does not write back to it, since Get Data reads the list's CheckedItems.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }
    }
}
