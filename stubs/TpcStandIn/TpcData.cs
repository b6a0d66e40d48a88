// Part of the TPC stand-in (stubs/TpcStandIn), a replacement for the rig's data server: the wells,
// traces and samples it serves, read from the CSV files in its data folder, and the sample rows
// a data request asks for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TpcStandIn
{
    class Well
    {
        public Dictionary<string, string> Fields = new Dictionary<string, string>();

        public string this[string name]
        {
            get { return Fields[name]; }
        }
    }

    class Trace
    {
        public string Id;
        public string Name;
        public string ViewUnit;
    }

    class Sample
    {
        public int WellId;
        public long Time;
        public double Depth;
        public Dictionary<string, double> Values = new Dictionary<string, double>();
    }

    /// <summary>
    /// One row of a data reply: the time it stands for and the sample it shows.
    /// </summary>
    class Row
    {
        public long Time;
        public Sample Sample;
    }

    class TpcData
    {
        public List<Well> Wells = new List<Well>();
        public List<Trace> Traces = new List<Trace>();
        public List<Sample> Samples = new List<Sample>();
        public string DataDir;

        public TpcData(string dataDir)
        {
            DataDir = dataDir;
            foreach (string[] line in ReadCsv("wells.csv", out string[] header))
            {
                Well well = new Well();
                for (int i = 0; i < header.Length; i++)
                {
                    well.Fields[header[i]] = line[i];
                }
                Wells.Add(well);
            }
            foreach (string[] line in ReadCsv("traces.csv", out _))
            {
                Traces.Add(new Trace { Id = line[0], Name = line[1], ViewUnit = line[2] });
            }
            foreach (string[] line in ReadCsv("samples.csv", out string[] columns))
            {
                Sample sample = new Sample { WellId = int.Parse(line[0]), Time = long.Parse(line[1]), Depth = Number(line[2]) };
                for (int i = 3; i < columns.Length; i++)
                {
                    sample.Values[columns[i]] = Number(line[i]);
                }
                Samples.Add(sample);
            }
        }

        /// <summary>
        /// The first well of the list is the one the rig is drilling now.
        /// </summary>
        public Well CurrentWell
        {
            get { return Wells[0]; }
        }

        public Well FindWell(string id)
        {
            return Wells.FirstOrDefault(w => w["wellid"] == id);
        }

        /// <summary>
        /// A well's samples with from &lt;= time &lt; to, oldest first.
        /// </summary>
        public List<Sample> Window(Well well, long from, long to)
        {
            int id = int.Parse(well["wellid"]);
            return Samples.Where(s => s.WellId == id && s.Time >= from && s.Time < to).OrderBy(s => s.Time).ToList();
        }

        /// <summary>
        /// A row each time the depth passes the next multiple of the increment.
        /// </summary>
        public static List<Row> DepthRows(List<Sample> window, double increment)
        {
            List<Row> rows = new List<Row>();
            double next = window.Count > 0 ? Math.Ceiling(window[0].Depth / increment) * increment : 0;
            foreach (Sample sample in window)
            {
                if (sample.Depth >= next)
                {
                    rows.Add(new Row { Time = sample.Time, Sample = sample });
                    next = (Math.Floor(sample.Depth / increment) + 1) * increment;
                }
            }
            return rows;
        }

        /// <summary>
        /// A row every period seconds from start, showing the latest sample at that time.
        /// </summary>
        public static List<Row> TimeRows(List<Sample> window, long start, long end, long period)
        {
            List<Row> rows = new List<Row>();
            for (long t = start; t < end && period > 0; t += period)
            {
                Sample latest = window.LastOrDefault(s => s.Time <= t);
                if (latest != null)
                {
                    rows.Add(new Row { Time = t, Sample = latest });
                }
            }
            return rows;
        }

        public static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        public static string Text(double number)
        {
            return number.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private IEnumerable<string[]> ReadCsv(string name, out string[] header)
        {
            string[] lines = File.ReadAllLines(Path.Combine(DataDir, name));
            header = lines[0].Split(',');
            return lines.Skip(1).Where(l => l.Length > 0).Select(l => l.Split(',')).ToList();
        }
    }
}
