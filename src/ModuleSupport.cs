using System;
using System.IO;
using System.Linq;

namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    /// <summary>
    /// Logs the failures of the module's members with their values, and exports archived logs.
    /// </summary>
    internal static class ModuleSupport
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Logs the exception with the values that the failing member held; the caller rethrows.
        /// </summary>
        internal static void LogFailure(Exception ex, params object[] values)
        {
            log.Error("Failed with values: " + string.Join(", ", values.Select(value => value ?? "null")), ex);
        }

        /// <summary>
        /// Copies the archived log to the export directory under the export file name; a failure throws.
        /// </summary>
        internal static bool ExportArchive(ExportFileEventArgs options)
        {
            return ExportArchive(options, Path.Combine(options.ExportDirectory, options.ExportFileName));
        }

        /// <summary>
        /// Copies the archived log to the file given; a failure throws.
        /// </summary>
        internal static bool ExportArchive(ExportFileEventArgs options, string fileName)
        {
            File.Copy(options.ArchivePath, fileName, true);
            return true;
        }
    }
}
