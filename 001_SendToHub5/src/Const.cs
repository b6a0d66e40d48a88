using System.IO;

namespace SendToHub5
{
    /// <summary>
    /// Values shared by the forms and the download workers.
    /// </summary>
    public class Const
    {
        public enum DataType { DEPTH, TIME, ROP_GAS };

        /// <summary>
        /// The system's temp folder, ending in a separator, so that file names can be appended to it.
        /// </summary>
        public static readonly string TempDir = Path.GetTempPath();

        public const string HelpdeskMsg = "If the problem persists, please call the helpdesk.";

        /// <summary>
        /// The FTP account of the server's mail queue, the one TpcServer logs in with.
        /// </summary>
        public const string ftpUser = "rigftpuser";
        public const string ftpPassword = "FTP_PASSWORD_PLACEHOLDER";
    }
}
