// Opens the export dialog as the module's own callers do, with the export options from the command line:
//   mono ExportDialog.exe ARCHIVE_PATH EXPORT_DIRECTORY EXPORT_FILE_NAME
using System;
using System.Windows.Forms;
using DraroTec.ManagementEndpoint.Module.EventLog;

namespace ExportDialog
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var dialog = new ExportOptionsDialog();
            dialog.Options = new ExportFileEventArgs { ArchivePath = args[0], ExportDirectory = args[1], ExportFileName = args[2] };
            Application.Run(dialog);
        }
    }
}
