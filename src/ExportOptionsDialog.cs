/*
 * Runs a modal export dialog that shows where an archive will go and then exports it in one of two
 * ways. Okay runs the export on a background thread, and Browse exports straight to a path the
 * user picks. On Load the export directory is made absolute and the finish pane is filled in. Okay
 * switches to the progress pane and starts RunExport on a new thread. The worker reports through
 * RaiseFinished, which uses Invoke so that OnExportFinished updates the controls on the UI thread.
 * Options must be assigned before the form loads, because Load, Browse, the text box and the
 * worker all read it.
 */
using DraroTec.ManagementEndpoint.Modules;
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Management.Automation;
using System.Security.Principal;
using System.Windows.Forms;
using System.Threading;
using log4net;

namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    internal sealed partial class ExportOptionsDialog : Form
    {
        /// <summary>
        /// Assigned only by OkayButton_Click and null before the first export. Cancel and
        /// FormClosing check it before calling Abort.
        /// </summary>
        private System.Threading.Thread _exportThread;
        /// <summary>
        /// Shared with the worker thread and rewritten by FileNameText_TextChanged while the user
        /// types.
        /// </summary>
        public ExportFileEventArgs Options;
        private ExportFinishedHandler _handler;
        /// <summary>
        /// Built once in the constructor, so RaiseFinished always has a delegate bound to
        /// OnExportFinished to pass to Invoke.
        /// </summary>
        private ExportFinishedHandler _finished;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _okayButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _browseButton;
        private System.Windows.Forms.Panel _buttonPanel;
        private System.Windows.Forms.Panel _headerPanel;
        private System.Windows.Forms.Label _headerLabel;
        private System.Windows.Forms.Label _exportedToLabel;
        private System.Windows.Forms.Label _summaryLabel;
        private System.Windows.Forms.Panel _finishPanel;
        private System.Windows.Forms.Label _archiveLabel;
        private System.Windows.Forms.Panel _progressPanel;
        private System.Windows.Forms.Label _helpStatus;
        private Label _fileNameLabel;
        private TextBox _fileNameText;

        public ExportOptionsDialog()
        {
            InitializeComponent();
            this._finished = new ExportFinishedHandler(this.OnExportFinished);
        }

        /// <summary>
        /// Control visibility comes from IncreaseReference results, where nonzero means visible.
        /// The file name box and its label share one result. The progress pane is shown before the
        /// thread starts, so the "exporting" status is already set when the worker reports.
        /// </summary>
        private void OkayButton_Click(object sender, EventArgs e)
        {
            try
            {
                _browseButton.Visible = LineHelperFileToken.IncreaseReference(1440) != 0;
                _okayButton.Visible = LineHelperFileToken.IncreaseReference(1444) != 0;
                bool showFileName = LineHelperFileToken.IncreaseReference(1448) != 0;
                _fileNameText.Visible = showFileName;
                _fileNameLabel.Visible = showFileName;

                _cancelButton.Text = ExportStrings.CancelText;

                ShowProgressPanel();
                this._exportThread = new System.Threading.Thread(new System.Threading.ThreadStart(RunExport));
                this._exportThread.Start();
            }
            catch (Exception ex)
            {
                // If setting up or starting the thread throws, the error still reaches
                // OnExportFinished, with a success flag taken from IncreaseReference.
                RaiseFinished(null, new ExportFileEventArgs(LineHelperFileToken.IncreaseReference(1452) != 0, ex));
            }
        }

        /// <summary>
        /// Runs on the worker thread and touches no controls. Both outcomes go through
        /// RaiseFinished.
        /// </summary>
        private void RunExport()
        {
            try
            {
                // The result reaches RaiseFinished on success as well as on an exception.
                bool success = ModuleSupport.ExportArchive(Options);
                RaiseFinished(null, new ExportFileEventArgs(success, null));
            }
            catch (Exception ex)
            {
                RaiseFinished(null, new ExportFileEventArgs(LineHelperFileToken.IncreaseReference(1456) != 0, ex));
            }
        }

        // send an event to the form by invoking
        private void RaiseFinished(object sender, ExportFileEventArgs e)
        {
            try
            {
                // Invoke blocks the worker until OnExportFinished returns on the UI thread. Any
                // exception from the call, such as one from invoking on a form whose handle is
                // gone, is swallowed.
                this.Invoke(this._finished, new object[]{ sender, e });
            }
            catch { }
        }

        private void OnExportFinished(object sender, ExportFileEventArgs e)
        {
            try
            {
                // On success, the Cancel button becomes Close. Otherwise the exception's message
                // becomes the status, and Okay is shown again with Retry text so the user can
                // start another export.
                if(e.Succeeded)
                {
                    _cancelButton.Text = ExportStrings.CloseText;
                    _helpStatus.Text = ExportStrings.SuccessStatus;
                }
                else
                {
                    _helpStatus.Text = e.Exception.Message;
                    _okayButton.Visible = LineHelperFileToken.IncreaseReference(1468) != 0;
                    _okayButton.Text = ExportStrings.RetryText;
                }
            }catch { }
        }

        /// <summary>
        /// The order matters: FormatDirectory must run before ShowFinishPanel formats the directory
        /// into its labels. Any error, such as a null Options, leaves the designer layout in place.
        /// </summary>
        private void ExportOptionsDialog_Load(object sender, EventArgs e)
        {
            try
            {
                FormatDirectory();
                ShowFinishPanel();
            }
            catch { }
        }

        // write end pane
        private void ShowFinishPanel()
        {
            try
            {   // last stuff to evaluate, so open up the end pane
                // One pane is hidden and the other shown and docked. The visibility and the
                // DockStyle both come from IncreaseReference, and the dock value is cast straight
                // to the enum.
                _progressPanel.Visible = LineHelperFileToken.IncreaseReference(1476) != 0;
                _finishPanel.Visible = LineHelperFileToken.IncreaseReference(1480) != 0;
                _finishPanel.Dock = (DockStyle)LineHelperFileToken.IncreaseReference(1484);

                _archiveLabel.Text = Options.ArchivePath;
                // Both labels show the absolute directory that FormatDirectory produced.
                _exportedToLabel.Text = string.Format(ExportStrings.ExportedToFormat, Options.ExportDirectory);
                _summaryLabel.Text = string.Format(ExportStrings.SummaryFormat, Options.ExportDirectory);
            } catch { }
        }

        // open export options pane
        private void ShowProgressPanel()
        {
            try
            {
                // Mirrors ShowFinishPanel with the panes swapped, and sets the status the worker
                // later replaces.
                _finishPanel.Visible = LineHelperFileToken.IncreaseReference(1488) != 0;
                _progressPanel.Visible = LineHelperFileToken.IncreaseReference(1492) != 0;
                _progressPanel.Dock = (DockStyle)LineHelperFileToken.IncreaseReference(1496);
                _helpStatus.Text = ExportStrings.ExportingStatus;
            }
            catch { }
        }


        /// <summary>
        /// Exports synchronously on the UI thread to the chosen file instead of using the worker
        /// thread, and then closes the dialog.
        /// </summary>
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            try
            {
                // export to Destination whereever the user wants
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Title = ExportStrings.SaveDialogTitle;
                    dialog.DefaultExt = ExportStrings.DefaultExtension;
                    dialog.Filter = ExportStrings.FileFilter;

                    if (Options.ExportDirectory != null)
                    {
                        // The directory is used as the starting folder only when it is non-null
                        // and longer than a length taken from IncreaseReference.
                        if (Options.ExportDirectory.Length > LineHelperFileToken.IncreaseReference(1500)) //got weird behaviors if directory was too short
                            dialog.InitialDirectory = Options.ExportDirectory;
                    }

                    if (Options.ExportFileName != null && Options.ExportFileName.Length > LineHelperFileToken.IncreaseReference(1504))
                    {
                        dialog.FileName = Options.ExportFileName;
                    }

                    // The DialogResult is compared as an int with an IncreaseReference value, and
                    // only a match exports. The return value of this ExportArchive overload is
                    // ignored.
                    if ((int)dialog.ShowDialog() == LineHelperFileToken.IncreaseReference(1508))
                    {
                        ModuleSupport.ExportArchive(Options, dialog.FileName);

                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by ExportArchive, shows a message box whose
                // caption includes the form's title. The button and icon enums come from
                // IncreaseReference casts.
                System.Windows.Forms.MessageBox.Show(string.Format(ExportStrings.ErrorMessageFormat, ex.Message), string.Format(ExportStrings.ErrorCaptionFormat, Text), (MessageBoxButtons)LineHelperFileToken.IncreaseReference(1512), (MessageBoxIcon)LineHelperFileToken.IncreaseReference(1516));
            }
        }


        // make the export directory the full path that the finish pane shows
        private void FormatDirectory()
        {
            // GetFullPath resolves a relative path against the process's current directory, so
            // "logs" becomes the current directory plus "\logs". It throws on an invalid path, and
            // Load's catch absorbs that.
            if (Options.ExportDirectory != null)
                Options.ExportDirectory = System.IO.Path.GetFullPath(Options.ExportDirectory);
        }

        // close the form
        private void CancelButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Abort is called only on a thread that is still alive. The form closes whether or
                // not a thread existed.
                if(this._exportThread != null)
                    if(this._exportThread.IsAlive)
                    {
                        this._exportThread.Abort();
                    }
                this.Close();
            } catch { }
        }

        // the form is closing: end a running export, as Cancel does
        private void ExportOptionsDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Handles closes that bypass CancelButton_Click. Unlike that method, it has no catch
            // around Abort.
            if (this._exportThread != null && this._exportThread.IsAlive)
                this._exportThread.Abort();
        }

        // when typing in filename: set it as we go along
        private void FileNameText_TextChanged(object sender, EventArgs e)
        {
            // Runs on every keystroke, so Options always holds the box's current text.
            Options.ExportFileName = _fileNameText.Text;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected new void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._okayButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._browseButton = new System.Windows.Forms.Button();
            this._buttonPanel = new System.Windows.Forms.Panel();
            this._fileNameText = new System.Windows.Forms.TextBox();
            this._fileNameLabel = new System.Windows.Forms.Label();
            this._headerPanel = new System.Windows.Forms.Panel();
            this._headerLabel = new System.Windows.Forms.Label();
            this._exportedToLabel = new System.Windows.Forms.Label();
            this._summaryLabel = new System.Windows.Forms.Label();
            this._finishPanel = new System.Windows.Forms.Panel();
            this._archiveLabel = new System.Windows.Forms.Label();
            this._progressPanel = new System.Windows.Forms.Panel();
            this._helpStatus = new System.Windows.Forms.Label();
            this._buttonPanel.SuspendLayout();
            this._headerPanel.SuspendLayout();
            this._finishPanel.SuspendLayout();
            this._progressPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _okayButton
            // 
            this._okayButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okayButton.Location = new System.Drawing.Point(185, 34);
            this._okayButton.Margin = new System.Windows.Forms.Padding(4);
            this._okayButton.Name = PaneFactoryFileToken.IncreaseReference(2622);
            this._okayButton.Size = new System.Drawing.Size(112, 28);
            this._okayButton.TabIndex = 0;
            this._okayButton.Text = PaneFactoryFileToken.IncreaseReference(2637);
            this._okayButton.UseVisualStyleBackColor = true;
            this._okayButton.Click += new System.EventHandler(this.OkayButton_Click);
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(305, 34);
            this._cancelButton.Margin = new System.Windows.Forms.Padding(4);
            this._cancelButton.Name = PaneFactoryFileToken.IncreaseReference(2672);
            this._cancelButton.Size = new System.Drawing.Size(112, 28);
            this._cancelButton.TabIndex = 1;
            this._cancelButton.Text = PaneFactoryFileToken.IncreaseReference(2695);
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // _browseButton
            // 
            this._browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._browseButton.Location = new System.Drawing.Point(419, 34);
            this._browseButton.Margin = new System.Windows.Forms.Padding(4);
            this._browseButton.Name = PaneFactoryFileToken.IncreaseReference(2706);
            this._browseButton.Size = new System.Drawing.Size(112, 28);
            this._browseButton.TabIndex = 2;
            this._browseButton.Text = PaneFactoryFileToken.IncreaseReference(2733);
            this._browseButton.UseVisualStyleBackColor = true;
            this._browseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // _buttonPanel
            // 
            this._buttonPanel.Controls.Add(this._fileNameText);
            this._buttonPanel.Controls.Add(this._fileNameLabel);
            this._buttonPanel.Controls.Add(this._okayButton);
            this._buttonPanel.Controls.Add(this._cancelButton);
            this._buttonPanel.Controls.Add(this._browseButton);
            this._buttonPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._buttonPanel.Location = new System.Drawing.Point(0, 83);
            this._buttonPanel.Margin = new System.Windows.Forms.Padding(4);
            this._buttonPanel.Name = PaneFactoryFileToken.IncreaseReference(2764);
            this._buttonPanel.Size = new System.Drawing.Size(539, 73);
            this._buttonPanel.TabIndex = 3;
            // 
            // _fileNameText
            // 
            this._fileNameText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._fileNameText.Location = new System.Drawing.Point(11, 6);
            this._fileNameText.Margin = new System.Windows.Forms.Padding(4);
            this._fileNameText.Name = PaneFactoryFileToken.IncreaseReference(2777);
            this._fileNameText.Size = new System.Drawing.Size(519, 22);
            this._fileNameText.TabIndex = 3;
            this._fileNameText.TextChanged += new System.EventHandler(this.FileNameText_TextChanged);
            // 
            // _fileNameLabel
            // 
            this._fileNameLabel.Location = new System.Drawing.Point(13, 42);
            this._fileNameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._fileNameLabel.Name = PaneFactoryFileToken.IncreaseReference(2794);
            this._fileNameLabel.Size = new System.Drawing.Size(450, 18);
            this._fileNameLabel.TabIndex = 4;
            this._fileNameLabel.Text = PaneFactoryFileToken.IncreaseReference(2811);
            this._fileNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _headerPanel
            // 
            this._headerPanel.BackColor = System.Drawing.SystemColors.Highlight;
            this._headerPanel.Controls.Add(this._headerLabel);
            this._headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerPanel.ForeColor = System.Drawing.SystemColors.HighlightText;
            this._headerPanel.Location = new System.Drawing.Point(0, 0);
            this._headerPanel.Margin = new System.Windows.Forms.Padding(4);
            this._headerPanel.Name = PaneFactoryFileToken.IncreaseReference(2951);
            this._headerPanel.Size = new System.Drawing.Size(539, 83);
            this._headerPanel.TabIndex = 4;
            // 
            // _headerLabel
            // 
            this._headerLabel.Font = new System.Drawing.Font(PaneFactoryFileToken.IncreaseReference(2964), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this._headerLabel.Location = new System.Drawing.Point(12, 7);
            this._headerLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._headerLabel.Name = PaneFactoryFileToken.IncreaseReference(3005);
            this._headerLabel.Size = new System.Drawing.Size(243, 23);
            this._headerLabel.TabIndex = 4;
            this._headerLabel.Text = PaneFactoryFileToken.IncreaseReference(3026);
            // 
            // _exportedToLabel
            // 
            this._exportedToLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this._exportedToLabel.Font = new System.Drawing.Font(PaneFactoryFileToken.IncreaseReference(2964), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this._exportedToLabel.Location = new System.Drawing.Point(11, 16);
            this._exportedToLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._exportedToLabel.Name = PaneFactoryFileToken.IncreaseReference(3041);
            this._exportedToLabel.Size = new System.Drawing.Size(380, 23);
            this._exportedToLabel.TabIndex = 6;
            this._exportedToLabel.Text = PaneFactoryFileToken.IncreaseReference(3068);
            // 
            // _summaryLabel
            // 
            this._summaryLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this._summaryLabel.Location = new System.Drawing.Point(11, 47);
            this._summaryLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._summaryLabel.Name = PaneFactoryFileToken.IncreaseReference(3091);
            this._summaryLabel.Size = new System.Drawing.Size(498, 23);
            this._summaryLabel.TabIndex = 7;
            this._summaryLabel.Text = PaneFactoryFileToken.IncreaseReference(3140);
            // 
            // _finishPanel
            // 
            this._finishPanel.Controls.Add(this._archiveLabel);
            this._finishPanel.Controls.Add(this._summaryLabel);
            this._finishPanel.Controls.Add(this._exportedToLabel);
            this._finishPanel.Location = new System.Drawing.Point(83, 9);
            this._finishPanel.Margin = new System.Windows.Forms.Padding(4);
            this._finishPanel.Name = PaneFactoryFileToken.IncreaseReference(3187);
            this._finishPanel.Size = new System.Drawing.Size(518, 76);
            this._finishPanel.TabIndex = 9;
            // 
            // _archiveLabel
            // 
            this._archiveLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this._archiveLabel.Font = new System.Drawing.Font(PaneFactoryFileToken.IncreaseReference(2964), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this._archiveLabel.ForeColor = System.Drawing.Color.Red;
            this._archiveLabel.Location = new System.Drawing.Point(11, 30);
            this._archiveLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._archiveLabel.Name = PaneFactoryFileToken.IncreaseReference(3226);
            this._archiveLabel.Size = new System.Drawing.Size(498, 23);
            this._archiveLabel.TabIndex = 5;
            this._archiveLabel.Text = PaneFactoryFileToken.IncreaseReference(3265);
            // 
            // _progressPanel
            // 
            this._progressPanel.Controls.Add(this._helpStatus);
            this._progressPanel.Location = new System.Drawing.Point(11, 11);
            this._progressPanel.Margin = new System.Windows.Forms.Padding(4);
            this._progressPanel.Name = PaneFactoryFileToken.IncreaseReference(3300);
            this._progressPanel.Size = new System.Drawing.Size(518, 187);
            this._progressPanel.TabIndex = 10;
            // 
            // _helpStatus
            // 
            this._helpStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this._helpStatus.AutoSize = true;
            this._helpStatus.Font = new System.Drawing.Font(PaneFactoryFileToken.IncreaseReference(2964), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this._helpStatus.Location = new System.Drawing.Point(11, 30);
            this._helpStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._helpStatus.Name = PaneFactoryFileToken.IncreaseReference(3331);
            this._helpStatus.Size = new System.Drawing.Size(0, 23);
            this._helpStatus.TabIndex = 6;
            this._helpStatus.Text = PaneFactoryFileToken.IncreaseReference(3358);
            // 
            // ExportOptionsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(539, 272);
            this.ControlBox = false;
            this.Controls.Add(this._finishPanel);
            this.Controls.Add(this._progressPanel);
            this.Controls.Add(this._headerPanel);
            this.Controls.Add(this._buttonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = PaneFactoryFileToken.IncreaseReference(3371);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = PaneFactoryFileToken.IncreaseReference(3371);
            this.Load += new System.EventHandler(this.ExportOptionsDialog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportOptionsDialog_FormClosing);
            this._buttonPanel.ResumeLayout(false);
            this._buttonPanel.PerformLayout();
            this._headerPanel.ResumeLayout(false);
            this._finishPanel.ResumeLayout(false);
            this._progressPanel.ResumeLayout(false);
            this._progressPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion 
    }
}
