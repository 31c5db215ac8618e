namespace Microsoft.PhotoToolboxFoundation
{
    using System;
    using System.Windows;
    using System.Windows.Media.Effects;
    using System.Collections.ObjectModel;
    using System.Windows.Controls;
    using Microsoft.PhotoToolboxFoundation.Properties;
    using Microsoft.PhotoToolboxFoundation;
    /// <summary>
    /// Dialog-oriented Task manager. This task manager needs a central dialog/window
    /// that will be modal over the application claling the show member. After Show returns,
    /// the caller can ask the ModalDispatchTask Manager if it was completed or not via Cancelled property.
    /// </summary>
    ///
    public class ModalDispatchTaskManager : DispatchTaskManager
    {
        /// <summary>
        /// Each manager owns one dialog. Since a closed WPF window cannot be shown again, show is
        /// meant to be called once per manager.
        /// </summary>
        private ModalProgressDialog dialog = new ModalProgressDialog();
        bool holdOpen = false;

        public ModalDispatchTaskManager(Window w)
        {
            this.dialog.Owner = w;

            // Frame (base class member) is required for the front desk to operate
            // and all task mgrs that use it must set it.
            base.Frame = dialog;

            // Initialize the task collection.
            // one task is probably the most likely in a modal dialog scenarion
            // but there is no reason inlcude more, as they will always be queued
            // and run in priority order within this task manager (explicitly not asynchronous).
            tasks = new Collection<DispatchTask>[1];
            // A single priority bucket; tasks are run one after another in the order they were
            // added.
            tasks[0] = new Collection<DispatchTask>();

            // Event handler for cancel button - passes notification down to dispatch
            // tasks so that they can, in turn, abort currently running service members.
            this.dialog.cancelButton.Click += new System.Windows.RoutedEventHandler(this.cancelButton_Click);
        }

        /// <summary>
        /// Auto-close or not. If you leave the default (false) the dialog machinery will
        /// close the dialog after progress completes. You can test the Empty peroperty in 
        /// separate code and true/false state that you want to close, etc.
        /// The design goal is to set the HoldOpen property before the call to show, like
        /// any other property - this is a best-fit from the lexicon of
        /// Message Box choices, which is quite limited.
        /// </summary>
        public bool HoldOpen
        {
            get
            {
                return this.holdOpen;
            }
            set
            {
                this.holdOpen = value;
            }
        }

        /// <summary>
        /// Set the title caption on the dialog.
        /// </summary>
        public string Title
        {
            set
            {
                this.dialog.Title = value;
            }
        }

        /// <summary>
        /// Sets the title progress bar caption - e.g. Saving ... etc.
        /// </summary>
        public string ProgressCaption
        {
            set
            {
                this.dialog.progressBar.Text = value;
            }
        }

        // Chief public method - Show the progress bar dialog and run task
        public void show(DispatchImageTask task)
        {
            this.addTask(task, DispatchTaskPriority.VeryHigh);

            // For convenience - autoMation to see if Task.Name sinks in as actual caption.
            dialog.progressBar.Text = task.Name;

            // The next call spins off the background thread to work
            // the task(s) until somebody cancels or calls CloseDialog()
            // properly the UX will be asleep until the dialog returns.

            this.launchBackgroundWorker();   // spin off thread
            // ShowDialog blocks the caller until performTask or other code closes the dialog.
            this.dialog.ShowDialog();        // block until thread completes
        }

        protected override void performTask(DispatchTask task)
        {
            base.performTask(task);

            double remaining = task.Count;
            double total = task.Total;
            // Count is the number of items left, so this gives the share done. For example,
            // Count 3 of Total 12 gives 75. A Total of 0 would divide by zero.
            double percent = ((total - remaining) / total) * 100.0;

            this.dialog.progressBar.Value = percent;

            // With HoldOpen set, the dialog stays open after the last task empties, and the caller
            // has to close it.
            if (task.Empty && !this.holdOpen)
            {
                this.dialog.Close();
            }
        }

        //
        // need a UX to cancel the task being run... a button
        // real application would not use this simple dialog UX
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < tasks.Length; i++)
            {
                // cancel is run on the context of the UX thread
                foreach (DispatchImageTask task in tasks[i])
                {
                    // insideCallback is set around each cancel call so the base class can tell the
                    // call comes from the UI thread.
                    this.insideCallback = true;
                    task.cancel();
                    this.insideCallback = false;
                }
            }
        }
    }

    /// <summary>
    /// ModalProgressDialog derives from WPF class Window and provides a simple cancel UX
    /// and a progress bar.
    /// </summary>
    public partial class ModalProgressDialog : Window
    {
        /// <summary>
        /// Instantiate a dialog to be used by the client as it sees fit. Interface used
        /// by DispatchImageTaskManager, and would be used by user only if building some
        /// other kind of task manager (apart from Modal and non-modal). A certain
        /// degree of expertise is required to visualize how to set the various fields modally.
        /// </summary>
        public ModalProgressDialog()
        {
            InitializeComponent();
            // Progress bar display must not display its own cancel button - we use ours on this dialog.

            this.progressBar.CancelRequired = false;
        }
    }
}
