/*
 * Shows a modal progress dialog while a Job runs on a BackgroundWorker, then reports the outcome
 * in a message box. Start wires the worker events, starts the worker and blocks in ShowDialog. The
 * worker's completion closes the dialog, after which m_jobResult holds the job's return value.
 * Progress events run on the UI thread and either reset the bar or advance it one step. Stop only
 * requests cancellation, which the job polls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using AK.Common;
using System.IO;

namespace WwiseProjectZipper
{
    public partial class JobForm : Form
    {
        private PackageSettings  m_settings;
        private BackgroundWorker m_worker;
        // Result from the job, null if cancelled, "" if successful, else a string containing an error message.
        private string           m_jobResult;

        public JobForm(PackageSettings in_settings)
        {
            InitializeComponent();

            m_settings = in_settings;
        }

        public void Start(IWin32Window in_owner)
        {
            // Reset before the worker starts, because DoWork overwrites it from the worker thread.
            m_jobResult = "";

            m_worker = new BackgroundWorker();
            m_worker.WorkerReportsProgress = true;
            m_worker.WorkerSupportsCancellation = true;
            m_worker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_worker_RunWorkerCompleted);
            m_worker.DoWork += new DoWorkEventHandler(m_worker_DoWork);
            // The worker must be started before ShowDialog, which blocks until RunWorkerCompleted
            // calls Close.
            m_worker.RunWorkerAsync();

            ShowDialog(in_owner);

            if (m_jobResult == null)
            {
                MessageBox.Show("Cancelled. The zip file that was created may be incomplete.", "Cancelled");
                return;
            }
            else if (m_jobResult.Length == 0)
			{
				try
				{
					// Reading the archive size can throw; the message then replaces the empty
					// result so that the check below shows it.
					MessageBox.Show( "Zip file '" + m_settings.ZipPath + "' was created successfully.\n\nSize: " + SystemInfo.BytesToReadableString( new System.IO.FileInfo( m_settings.ZipPath ).Length ), "Zip file created successfully." );
				}
				catch (Exception e)
				{
					m_jobResult = "An error occurred at the end of the job while getting the size of the zip file:\n\n" + e.Message;
				}
			}

			if (m_jobResult.Length > 0)
				MessageBox.Show(m_jobResult + "\n\nNote: You can press CTRL+C while this message has the focus to copy it to the clipboard", "Did not successfully create zip file!");
        }

        void m_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Close the dialog box when the worker thread is done.
            Close();
        }

        void m_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Job job = new Job(m_settings, m_worker);
            // Runs on a thread-pool thread and stores the result straight into the field, which
            // Start reads once ShowDialog has returned.
            m_jobResult = job.Start();
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Messages that arrive after Stop are ignored, so the label keeps showing
            // "Stopping...".
            if (!m_worker.CancellationPending)
            {
                if (e.UserState is ProgressInfoInit)
                {
                    ProgressInfoInit info = e.UserState as ProgressInfoInit;

                    progressBar.Minimum = 0;
                    progressBar.Maximum = info.Count;
                    progressBar.Value = 0;
                    progressBar.Step = 1;
                    progressLabel.Text = "";
                }
                else
                {
                    ProgressInfo info = (ProgressInfo)e.UserState;
                    // PerformStep does not go past Maximum, so messages beyond the counted total
                    // leave the bar full.
                    this.progressBar.PerformStep();
                    this.progressLabel.Text = info.Text;
                    this.progressLabel.Update();
                }
            }
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            // Cancel the asynchronous operation.
            m_worker.CancelAsync();
            this.progressLabel.Text = "Stopping...";
        }
    }
}
