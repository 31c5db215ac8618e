/*
 * Runs queued DispatchTask work on a window's dispatcher, one item per pass, so long jobs proceed
 * between UI events. Tasks sit in four priority bands. launchBackgroundWorker posts the first
 * pass. Each dispatchedBackgroundTask pass processes one item from the first task with work, drops
 * removable tasks whose sleep() agrees, and reposts itself at idle priority while work remains.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.ImageMetadata;

namespace Microsoft.PhotoToolboxFoundation
{
    public class DispatchTaskManager
    {
        public delegate void DoDispatchedBackgroundTask();

        /// <summary>
        /// True from the moment a pass is posted until a pass finds no work, so at most one chain
        /// of passes is queued.
        /// </summary>
        protected bool backgroundLoading;
        /// <summary>
        /// Four bands indexed by the priority's integer value and scanned from index 0 upward; a
        /// priority whose value falls outside 0–3 makes addTask throw.
        /// </summary>
        protected Collection<DispatchTask>[] tasks = new Collection<DispatchTask>[4];
        private Window frame;
        /// <summary>
        /// True only while a task's complete() runs; a pass entered during that call does no work
        /// and just reposts itself.
        /// </summary>
        protected bool insideCallback;

        private void init(Window w)
        {
            frame = w;
            for (int i = 0; i < tasks.Length; i++)
            {
                tasks[i] = new Collection<DispatchTask>();
            }
        }

        /// <summary>
        /// Leaves Frame null; it must be set before any pass is posted, because posting goes
        /// through Frame.Dispatcher.
        /// </summary>
        public DispatchTaskManager()
        {
            init(null);
        }

        public DispatchTaskManager(Window w)
        {
            init(w);
        }
 
        public Window Frame
        {
            get { return frame; }
            set { frame = value;  }
        }

        protected virtual void performTask( DispatchTask task )
        {
            task.processOneItem();
        }

        /// <summary>
        /// A removable task leaves its band only when sleep() returns true; otherwise it stays and
        /// is offered for removal again on the next pass.
        /// </summary>
        protected virtual void removeTask( Collection<DispatchTask> tasks, DispatchTask task )
        {
            if ( task.sleep() == true )
            {
                tasks.Remove(task);
            }
        }

        public virtual void addTask(DispatchTask task, DispatchTaskPriority priority)
        {
            tasks[(int)priority].Add(task);
            task.Manager = this;
        }

        /// <summary>
        /// Adds the task in the Normal band.
        /// </summary>
        public void addTask(DispatchTask task)
        {
            addTask(task, DispatchTaskPriority.Normal);
        }

        public void removeItem(Object obj)
        {
            foreach (Collection<DispatchTask> col in tasks)
            {
                foreach (DispatchTask d in col)
                {
                    d.itemRemoved(obj);
                }
            }
        }

        public virtual void launchBackgroundWorker()
        {
            if (backgroundLoading)
            {
                return;
            }

            // Removals are gathered and applied after each band's foreach, because changing a
            // collection while enumerating it throws.
            Collection<DispatchTask> doomed = new Collection<DispatchTask>();

            for (int i = 0; i < tasks.Length; i++)
            {
                doomed.Clear();
                foreach (DispatchTask task in tasks[i])
                {
                    if (task.TaskRemovable)
                    {
                        doomed.Add(task);
                    }
                    else
                    {
                        if (!backgroundLoading && !task.Empty)
                        {
                            backgroundLoading = true;
                            frame.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DoDispatchedBackgroundTask(dispatchedBackgroundTask));
                        }
                    }
                }
                if (doomed.Count > 0)
                {
                    foreach (DispatchTask task in doomed)
                    {
                        removeTask(tasks[i], task);
                    }
                }
            }
        }

        /// <summary>
        /// Example with two items in a band 0 task and five in a band 1 task. Pass 1 does one band
        /// 0 item. Pass 2 does the last band 0 item and calls complete(), then finds the band 1
        /// task non-empty and reposts. Pass 3 does a band 1 item. Later bands wait until earlier
        /// ones are empty.
        /// </summary>
        public virtual void dispatchedBackgroundTask()
        {
            bool RequestReschedule = false;

            if (insideCallback)
            {
                RequestReschedule = true;
            }
            else
            {
                Collection<DispatchTask> doomed = new Collection<DispatchTask>();

                bool FoundOne = false;
                int i;
                for (i = 0; i < tasks.Length; i++)
                {
                    doomed.Clear();
                    foreach (DispatchTask task in tasks[i])
                    {
                        if (task.TaskRemovable)
                        {
                            doomed.Add(task);
                        }
                        else
                        {
                            if (!task.Empty)
                            {
                                if (!FoundOne)
                                {
                                    performTask(task);
                                    FoundOne = true;
                                    if (task.Empty)
                                    {
                                        insideCallback = true;
                                        if (task.complete())
                                        {
                                            task.TaskRemovable = true;
                                        }
                                        insideCallback = false;
                                    }
                                    // A removable task is queued for removal after this band's
                                    // scan, and a repost still follows. An emptied task that stays
                                    // lets the scan continue to its siblings.
                                    if (task.TaskRemovable)
                                    {
                                        doomed.Add(task);
                                    }
                                    else if (task.Empty)
                                    {
                                        continue;
                                    }
                                }
                                // Any non-empty task, whether run or not, asks for another pass.
                                // The break ends this band's scan; later bands only test for work,
                                // since FoundOne is already set.
                                RequestReschedule = true;
                                break;
                            }
                        }
                    }
                    if (doomed.Count > 0)
                    {
                        foreach (DispatchTask task in doomed)
                        {
                            removeTask(tasks[i], task);
                        }
                    }
                }
            }
            // SystemIdle keeps passes behind input and rendering; clearing the flag lets the next
            // launchBackgroundWorker start a new chain.
            if (RequestReschedule)
            {
                frame.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new DoDispatchedBackgroundTask(dispatchedBackgroundTask));
            }
            else
            {
                backgroundLoading = false;
            }
        }
    }
}
