using System;
using System.IO;
using System.Linq;

namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    /// <summary>
    /// Logs the failures of the module's members with their values, and exports archived logs.
    /// </summary>
    internal static class ClientResolverFileToken
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Logs the exception with the values that the failing member held; the caller rethrows.
        /// </summary>
        internal static void QuoteAspect(Exception ex, params object[] values)
        {
            log.Error("Failed with values: " + string.Join(", ", values.Select(value => value ?? "null")), ex);
        }

        internal static void InsertPage(Exception ex, params object[] values)
        {
            QuoteAspect(ex, values);
        }

        internal static void ListSymbol(Exception ex, params object[] values)
        {
            QuoteAspect(ex, values);
        }

        /// <summary>
        /// Copies the archived log to the export directory under the export file name; a failure throws.
        /// </summary>
        internal static bool IncreaseReference(ExportFileEventArgs options)
        {
            return IncreaseReference(options, Path.Combine(options.ExportDirectory, options.ExportFileName));
        }

        /// <summary>
        /// Copies the archived log to the file given; a failure throws.
        /// </summary>
        internal static bool IncreaseReference(ExportFileEventArgs options, string fileName)
        {
            File.Copy(options.ArchivePath, fileName, true);
            return true;
        }
    }
}
