/*
 * Carries the result of an archive export from the worker thread to the dialog, together with the
 * archive path, export directory and file name that the dialog reads and edits. Succeeded and
 * Exception are filled by the two-argument constructor, and Completed has no setter. OptionA and
 * OptionB are instance properties backed by static fields, so every instance shares them. The
 * static constructor sets both once from LineHelperFileToken.IncreaseReference, and any nonzero
 * result counts as true.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Management.Automation;
using System.Security.Principal;
using System.Windows.Forms;

namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    /// <summary>
    /// An attribute whose constructor takes a string and discards it, so it keeps no state.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }

    /// <summary>
    /// Handles the result of the concurrent export file.
    /// </summary>
    internal delegate void ExportFinishedHandler(object sender, ExportFileEventArgs e);

    /// <summary>
    /// Event Args for the concurrent export file result
    /// </summary>
    internal sealed class ExportFileEventArgs : EventArgs
    {
        internal bool _completed;
        internal bool _succeeded;
        internal bool _failed;
        internal Exception _exception;

        internal static bool _optionA;
        internal static bool _optionB;

        public string ArchivePath;
        public string ExportDirectory;
        public string ExportFileName;

        public bool Completed { get { return _completed; } }

        public bool Succeeded { get { return _succeeded; } set { _succeeded = value; } }
        public bool Failed { get { return _failed; } set { _failed = value; } }

        public Exception Exception { get { return _exception; } }

        /// <summary>
        /// Setting OptionA or OptionB on one instance changes the value seen by every other
        /// instance, because the backing fields are static.
        /// </summary>
        public bool OptionA { get { return _optionA; } set { _optionA = value; } }
        public bool OptionB { get { return _optionB; } set { _optionB = value; } }

        public ExportFileEventArgs()
        {
        }

        /// <summary>
        /// The dialog creates one of these for each finished export. The exception is null when
        /// ExportArchive returns normally.
        /// </summary>
        public ExportFileEventArgs(bool succeeded, Exception exception)
        {
            _succeeded = succeeded;
            _exception = exception;
        }

        #region static definitions
        /// <summary>
        /// Runs once, before the type is first used.
        /// </summary>
        static ExportFileEventArgs()
        {
            _optionA = LineHelperFileToken.IncreaseReference(2232) != 0;
            _optionB = LineHelperFileToken.IncreaseReference(2236) != 0;
        }
        #endregion 

    }
}
