// The TPC stand-in: a replacement for the rig's data server, which can't be had here. It serves
// the server's CGIs over HTTP on this machine's loopback, port 80, computing each reply from the
// CSV and XML files in its data folder and from the request, and writes the legacy EDR files under
// a server root folder, which the FTP stand-in (pyftpdlib, started by stubs/start-tpc) serves.
//   mono TpcStandIn.exe --root DIR [--legacy]
// With --legacy it is a legacy server: the newer CGIs (welllist, tracelist, getdata, datagateway)
// answer 404.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace TpcStandIn
{
    class Program
    {
        private static readonly string[] NewCgis = { "welllist.cgi", "tracelist.cgi", "getdata.cgi", "datagateway.cgi" };

        private static TpcData _data;
        private static string _root;
        private static bool _legacy;

        static int Main(string[] args)
        {
            _legacy = args.Contains("--legacy");
            int rootAt = Array.IndexOf(args, "--root");
            if (rootAt < 0 || rootAt + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: TpcStandIn.exe --root DIR [--legacy]");
                return 2;
            }
            _root = args[rootAt + 1];
            _data = new TpcData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:80/");
            listener.Prefixes.Add("http://127.0.0.1:80/");
            listener.Start();
            Console.WriteLine("TPC stand-in on port 80 (" + (_legacy ? "legacy" : "new") + " server), root " + _root);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { Handle(context); });
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string cgi = context.Request.Url.AbsolutePath;
                cgi = cgi.Substring(cgi.LastIndexOf('/') + 1);
                NameValueCollection query = context.Request.QueryString;
                string body = (_legacy && NewCgis.Contains(cgi)) ? null : Reply(cgi, query);
                if (body == null)
                {
                    response.StatusCode = 404;
                    body = "Not Found\n";
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + response.StatusCode);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = "text/plain";
                if (context.Request.HttpMethod != "HEAD")
                {
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                response.StatusCode = 500;
            }
            response.Close();
        }

        /// <summary>
        /// The body of a CGI's reply, or null for a CGI this server does not have.
        /// </summary>
        private static string Reply(string cgi, NameValueCollection query)
        {
            switch (cgi)
            {
                case "welllist.cgi": return WellList();
                case "tracelist.cgi": return TraceList();
                case "getdata.cgi": return GetData(query);
                case "jobname.cgi": return JobName(query["EFFTIME"]);
                case "sendtohub.cgi": return string.IsNullOrEmpty(query["W"]) ? LegacyLists() : WellHeader(query["W"]);
                case "datagateway.cgi": return TourSheet(query["GUID"], query["DATE"]);
                case "edrdata.cgi": return EdrData(query);
                default: return null;
            }
        }

        private static string WellList()
        {
            string[] fields = { "wellid", "guid", "wellname", "creationtime", "starttime", "contractor", "operator", "rignamenum", "location", "apiwellnum" };
            StringBuilder xml = new StringBuilder("<wells>");
            foreach (Well well in _data.Wells)
            {
                xml.Append("<well>");
                foreach (string field in fields)
                {
                    xml.Append("<" + field + ">" + SecurityElement.Escape(well[field]) + "</" + field + ">");
                }
                xml.Append("</well>");
            }
            return xml.Append("</wells>").ToString();
        }

        private static string TraceList()
        {
            StringBuilder xml = new StringBuilder("<traces>");
            foreach (Trace trace in _data.Traces)
            {
                xml.Append("<trace><traceid>" + trace.Id + "</traceid><name>" + SecurityElement.Escape(trace.Name)
                    + "</name><viewunit>" + trace.ViewUnit + "</viewunit></trace>");
            }
            return xml.Append("</traces>").ToString();
        }

        /// <summary>
        /// Depth (W, ST to ET, a row every DI of depth) or time (the current well, a row every SP
        /// seconds for TP seconds from ST) data, with the asked traces' values; empty with no samples.
        /// </summary>
        private static string GetData(NameValueCollection query)
        {
            long start = long.Parse(query["ST"]);
            List<Row> rows;
            if (query["T"] == "time")
            {
                long end = start + (long)TpcData.Number(query["TP"]);
                rows = TpcData.TimeRows(_data.Window(_data.CurrentWell, start, end), start, end, long.Parse(query["SP"]));
            }
            else
            {
                Well well = _data.FindWell(query["W"] ?? "") ?? _data.CurrentWell;
                rows = TpcData.DepthRows(_data.Window(well, start, long.Parse(query["ET"]) + 1), TpcData.Number(query["DI"]));
            }
            if (rows.Count == 0)
            {
                return "";
            }
            List<string> ids = Ids(query["TR"]);
            StringBuilder reply = new StringBuilder();
            reply.Append("FIRSTTIME," + rows[0].Time + "\n");
            reply.Append("LASTTIME," + rows[rows.Count - 1].Time + "\n");
            reply.Append("TIME," + string.Join(",", ids) + "\n");
            foreach (Row row in rows)
            {
                reply.Append(row.Time + string.Concat(ids.Select(id => "," + TpcData.Text(row.Sample.Values[id]))) + "\n");
            }
            return reply.ToString();
        }

        private static string JobName(string startTime)
        {
            Well well = _data.Wells.FirstOrDefault(w => w["starttime"] == startTime);
            return well == null ? "" : well["jobname"];
        }

        /// <summary>
        /// The legacy server's units, well names and traces, every line ended by "\n" alone.
        /// </summary>
        private static string LegacyLists()
        {
            StringBuilder reply = new StringBuilder();
            reply.Append("#METRIC:" + (_data.Traces[0].ViewUnit == "ft_per_hr" ? "no" : "yes") + "\n");
            reply.Append("@1WELL LIST\n");
            foreach (Well well in _data.Wells)
            {
                reply.Append(well["wellname"] + "\n");
            }
            reply.Append("@1END WELL LIST\n@2TRACE LIST\n");
            foreach (Trace trace in _data.Traces)
            {
                reply.Append(trace.Name + "\t" + trace.Id + "\n");
            }
            return reply.Append("@2END TRACE LIST\n").ToString();
        }

        /// <summary>
        /// One well's mail header: a title line, a "KEY:value" line, the X-PSI lines and the well's
        /// name, then a closing line.
        /// </summary>
        private static string WellHeader(string wellId)
        {
            Well well = _data.FindWell(wellId);
            if (well == null)
            {
                return "";
            }
            StringBuilder reply = new StringBuilder("WELL HEADER\n");
            reply.Append("WELLID:" + well["wellid"] + "\n");
            reply.Append("X-PSI-OPERATOR: " + well["operator"] + "\n");
            reply.Append("X-PSI-CONTRACTOR: " + well["contractor"] + "\n");
            reply.Append("X-PSI-RIG: " + well["rignamenum"] + "\n");
            reply.Append("X-PSI-UWI: " + well["apiwellnum"] + "\n");
            reply.Append("X-PSI-LSD: " + well["location"] + "\n");
            reply.Append("X-PSI-GUID: " + well["guid"] + "\n");
            reply.Append("X-PSI-CREATIONTIME: " + well["creationtime"] + "\n");
            reply.Append("X-PSI-EFFTIME: " + well["starttime"] + "\n");
            reply.Append("X-PSI-WELLNAME: " + well["wellname"] + "\n");
            return reply.Append("END WELL HEADER\n").ToString();
        }

        /// <summary>
        /// A status line, a content line, a version line, a blank line, then the tour sheet on one line.
        /// </summary>
        private static string TourSheet(string guid, string date)
        {
            string file = Path.Combine(_data.DataDir, "toursheets", Path.GetFileName(guid + "_" + date + ".xml"));
            if (!File.Exists(file))
            {
                return "ERROR No tour sheet for " + guid + " on " + date + "\r\n";
            }
            string xml = string.Concat(File.ReadAllLines(file).Select(l => l.Trim()));
            return "OK Success\r\nContent-Type: text/xml\r\nVersion: 1\r\n\r\n" + xml;
        }

        /// <summary>
        /// Writes the current well's rows in [ST, ST + M minutes) to a tab-separated file under the
        /// root's P folder (empty with no samples) and names it.
        /// </summary>
        private static string EdrData(NameValueCollection query)
        {
            long start = long.Parse(query["ST"]);
            long end = start + long.Parse(query["M"]) * 60;
            List<Sample> window = _data.Window(_data.CurrentWell, start, end);
            List<string> ids;
            List<Row> rows;
            if (query["T"] == "time")
            {
                ids = Ids(query["TR"]);
                rows = TpcData.TimeRows(window, start, end, long.Parse(query["SP"]));
            }
            else
            {
                ids = query["T"] == "rop"
                    ? _data.Traces.Where(t => t.Name == "ROP" || t.Name == query["GAS"]).Select(t => t.Id).ToList()
                    : Ids(query["TR"]);
                rows = TpcData.DepthRows(window, TpcData.Number(query["DI"]));
            }
            string name = "edr_" + DateTime.UtcNow.Ticks + ".txt";
            string folder = Path.Combine(_root, query["P"].Trim('/'));
            Directory.CreateDirectory(folder);
            using (StreamWriter file = new StreamWriter(Path.Combine(folder, name)))
            {
                if (rows.Count > 0)
                {
                    file.Write("TIME\tDEPTH\t" + string.Join("\t", ids.Select(id => _data.Traces.First(t => t.Id == id).Name)) + "\n");
                }
                foreach (Row row in rows)
                {
                    file.Write(DateTimeOffset.FromUnixTimeSeconds(row.Time).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "\t"
                        + TpcData.Text(row.Sample.Depth) + string.Concat(ids.Select(id => "\t" + TpcData.Text(row.Sample.Values[id]))) + "\n");
                }
            }
            return "#FILE:" + name + "\n#ROWS:" + rows.Count + "\n#DONEFILE:" + name + "\n";
        }

        /// <summary>
        /// The asked trace ids that the server has, in the asked order.
        /// </summary>
        private static List<string> Ids(string traces)
        {
            return (traces ?? "").Split(',').Where(id => _data.Traces.Any(t => t.Id == id)).ToList();
        }
    }
}
