/*
 * Extends the task manager so that tasks marked VisibleToTheUser get a progress bar in the frame's
 * progress panel. Each task gets one UxPair record in progressBars, matched by reference.
 * visibility() adds a bar to the panel or removes it only when its visible flag changes. A bar is
 * shown when its task runs, when background loading starts, or before a background dispatch while
 * the task has work left. It is hidden when performTask leaves the task empty, and the record
 * stays in the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PhotoToolbox
{
    using Microsoft.PhotoToolboxFoundation;

    class VisibleTaskMaster : DispatchTaskManager
    {
        /// <summary>
        /// bar is created only for tasks visible to the user, and visible tracks whether that bar
        /// is in the panel now.
        /// </summary>
        internal class UxPair {
            internal PTProgressBar bar;
            internal DispatchTask task;
            internal bool visible;
        }

        private PhotoToolboxFrame frame;

        internal VisibleTaskMaster (PhotoToolboxFrame ptf) : base(ptf)
        {
            this.frame = ptf;
        }

        Collection<UxPair> progressBars = new Collection<UxPair>();

        private void visibility (UxPair ux, bool visible)
        {
            // Tasks that are not visible have no bar, so this return keeps a null bar away from
            // the panel.
            if (!ux.task.VisibleToTheUser)
                return;

            if (ux.visible != visible) {
                if (visible)
                    this.frame.progressPanel.Children.Add(ux.bar);
                else
                    this.frame.progressPanel.Children.Remove(ux.bar);
                ux.visible = visible;
            }
        }

        private UxPair addUx(DispatchTask task, bool visible)
        {
            foreach (UxPair pair in this.progressBars) {
                if (pair.task == task) {
                    this.visibility(pair, visible);
                    return pair;
                }
            }

            UxPair newUx = new UxPair();
            this.progressBars.Add(newUx);
            newUx.task = task;
            // visible starts false, so a later call to visibility with true does add the bar.
            newUx.visible = false;

            if (task.VisibleToTheUser) {
                newUx.bar = new PTProgressBar();
                newUx.bar.Width = this.frame.progressPanel.Width - 5;
                newUx.bar.Foreground = Brushes.White;
				newUx.bar.Background = frame.Background;
                newUx.bar.Height = 10;
                newUx.bar.Text = task.Name;
                newUx.bar.Maximum = 100;
                newUx.bar.Minimum = newUx.bar.Value = 0;
                newUx.bar.CancelRequired = false;

                this.visibility(newUx, visible);
            }

            return newUx;
        }
        private void removeUx(UxPair ux)
        {
            this.visibility(ux, false);
        }

        private void updateUx(UxPair ux)
        {
            if (ux.task.VisibleToTheUser) {
                double remain = ux.task.Count;
                double total = ux.task.Total;
                // This gives the percent of work done. With Total 20 and Count 5 left, (20 - 5) /
                // 20 * 100 = 75.
                double quotient = ((total - remain) / total) * 100;
                ux.bar.Value = quotient;
            }
        }

        protected override void performTask(DispatchTask task)
        {
			// The bar is shown before the base runs the task and is updated after it runs.
			UxPair ux = this.addUx(task, true);
            base.performTask(task);
            this.updateUx(ux);

            if (task.Empty)
                this.removeUx(ux);
        }

		protected override void removeTask(Collection<DispatchTask> tasks, DispatchTask task)
		{
            base.removeTask(tasks, task);
        }

		public override void addTask(DispatchTask task, DispatchTaskPriority priority)
		{
			base.addTask(task, priority);
            this.addUx(task, false);
		}

        public override void launchBackgroundWorker()
        {
            // Bars are shown only when loading switches on, found by comparing the flag before and
            // after the base call.
            bool wasLoading = this.backgroundLoading;
            base.launchBackgroundWorker();

            if (this.backgroundLoading && !wasLoading) {
                foreach (UxPair ux in this.progressBars) {
                    if (ux.task.Count > 0 && ux.task.VisibleToTheUser)
                        this.visibility(ux, true);
                }
            }
        }

        public override void dispatchedBackgroundTask()
        {
			foreach (UxPair ux in this.progressBars)
			{
				if (ux.task.Count > 0 && ux.task.VisibleToTheUser && !ux.visible)
					this.visibility(ux, true);
			}

            base.dispatchedBackgroundTask();
        }
    }
}
