/*
 * Tests drive ExportOptionsDialog through its controls. Each test writes an archive into a fresh
 * temporary folder, or names a missing one. It then opens the dialog non-modally with options that
 * point the export into that folder, clicks OK, and pumps messages until the status text leaves
 * the exporting status. Find turns an id into a control name and requires exactly one match. xUnit
 * builds a new instance for each test, so every test gets its own folder, which Dispose deletes
 * along with closing the dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DraroTec.ManagementEndpoint.Module.EventLog;
using Xunit;

namespace EventLog.Tests
{
    /// <summary>
    /// The export dialog opened as the example opens it, under Xvfb; controls are found by the names
    /// that the designer code gives them.
    /// </summary>
    public class ExportOptionsDialogTests : IDisposable
    {
        /// <summary>
        /// The folder is created when the test instance is built, under a random name in the temp
        /// path. The archive and every export land here.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private ExportOptionsDialog _dialog;

        private void Open(string archive)
        {
            _dialog = new ExportOptionsDialog();
            _dialog.Options = new ExportFileEventArgs { ArchivePath = archive, ExportDirectory = _folder, ExportFileName = "export.evtx" };
            // Show returns at once, unlike ShowDialog, so the test keeps running. The dialog's
            // messages are then handled only by the DoEvents calls in ClickOkAndWait.
            _dialog.Show();
        }

        private string WriteArchive()
        {
            string archive = Path.Combine(_folder, "archive.evtx");
            File.WriteAllText(archive, "archived log");
            return archive;
        }

        private Control Find(int id)
        {
            // Searching all descendants finds nested controls too. Single throws when no control,
            // or more than one, has the name.
            return _dialog.Controls.Find(PaneFactoryFileToken.IncreaseReference(id), true).Single();
        }

        /// <summary>
        /// Clicks OK and lets the dialog handle messages until the export has reported its result.
        /// </summary>
        private string ClickOkAndWait()
        {
            ((Button)Find(2622)).PerformClick();
            // The loop is bounded at 1000 rounds of 10 ms, about ten seconds. If the export is
            // still running after that, the exporting status is returned and the test's assertion
            // fails instead of hanging. If the status has already changed right after the click,
            // the loop does not run at all.
            for (int i = 0; i < 1000 && Find(3331).Text == ExportStrings.ExportingStatus; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return Find(3331).Text;
        }

        [Fact]
        public void OkCopiesTheArchiveAndShowsTheSuccess()
        {
            string archive = WriteArchive();
            Open(archive);

            Assert.Equal(archive, Find(3226).Text);
            Assert.Equal(ExportStrings.SuccessStatus, ClickOkAndWait());
            Assert.Equal(ExportStrings.CloseText, Find(2672).Text);
            Assert.Equal("archived log", File.ReadAllText(Path.Combine(_folder, "export.evtx")));
        }

        [Fact]
        public void AFailedExportShowsItsErrorAndOffersRetry()
        {
            string missing = Path.Combine(_folder, "missing.evtx");
            Open(missing);

            // The failure status has to carry the missing archive's path.
            Assert.Contains(missing, ClickOkAndWait());
            Assert.Equal(ExportStrings.RetryText, Find(2622).Text);
        }

        [Fact]
        public void TypingAFileNameSetsTheNameThatTheExportWrites()
        {
            Open(WriteArchive());
            // The typed name must override the ExportFileName given in Options.
            Find(2777).Text = "typed.evtx";

            ClickOkAndWait();

            Assert.True(File.Exists(Path.Combine(_folder, "typed.evtx")));
        }

        /// <summary>
        /// _dialog is null if Open never ran. The recursive delete removes the archive and any
        /// export with the folder.
        /// </summary>
        public void Dispose()
        {
            _dialog?.Close();
            _dialog?.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
