/*
 * Abstract base for a queue of work items run by a DispatchTaskManager. Items go into
 * itemsToProcess, subclasses consume them in processOneItem, and totalFiles counts everything
 * added so that progress can be shown as Total against Count. Adding an item calls the manager's
 * launchBackgroundWorker, so Manager must be assigned first. cancel raises DispatchJobCancelled
 * and then empties both the queue and the total, while complete lets a subscriber decide the
 * result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Microsoft.PhotoToolboxFoundation
{//abstract class
    public abstract class DispatchTask
    {
        public DispatchTask()
        { }

        /// <summary>
        /// Assigns totalFiles the item count, so the total starts out equal to the queue length.
        /// </summary>
        public DispatchTask(Collection<object> objects)
        {
            foreach (object obj in objects)
            {
                this.itemsToProcess.Add(obj);
            }
            this.totalFiles = objects.Count;
        }

        public delegate void DispatchJobCancelledDelegate();
        public event DispatchJobCancelledDelegate DispatchJobCancelled;
        /// <summary>
        /// Subscribers run before clear(true, true), so they can still read the queue and Total.
        /// </summary>
        public void cancel()
        {
            if (this.DispatchJobCancelled != null)
            {
                this.DispatchJobCancelled();
            }
            this.clear(true, true);
        }

        public delegate bool DispatchJobCompleteDelegate();
        public event DispatchJobCompleteDelegate DispatchJobComplete;
        /// <summary>
        /// Returns false when nobody has subscribed; with several handlers, the multicast call
        /// returns the value of the last one.
        /// </summary>
        public bool complete()
        {
            if (this.DispatchJobComplete != null)
            {
                return DispatchJobComplete();
            }
            return false;
        }
        /// <summary>
        /// Leaves itemsCompleted untouched in either case.
        /// </summary>
        public void clear(Boolean clearTotalCount, Boolean clearList)
        {
            if (clearTotalCount)
            {
                totalFiles = 0;
            }

            if (clearList)
            {
                itemsToProcess.Clear();
            }
        }

        /// <summary>
        /// Example: with Total 3 and Count 1, adding one item gives Total 4 and Count 2.
        /// </summary>
        public void addItemToList(object obj)
        {
            itemsToProcess.Add(obj);
            totalFiles++;
            this.manager.launchBackgroundWorker();
        }

        //default sleep implementaition
        public virtual bool sleep()
        {
            // Resets the name to null and reports true; subclasses may override this.
            name = null;
            return true;
        }

        public Boolean TrashItemsWhenProcessed { get { return trashWhenDone; } set { trashWhenDone = value; } }

        public Boolean Empty { get { return this.itemsToProcess.Count == 0; } }

        public Boolean TaskRemovable { get { return taskRemovable; } set { taskRemovable = value; } }

        public DispatchTaskManager Manager { set { manager = value; } }

        public String Name { get { return name; } set { name = value; } }

        /// <summary>
        /// Total counts the items added since the count was last cleared, while Count is what
        /// remains queued; processing or removing an item lowers Count but leaves Total alone.
        /// </summary>
        public int Total { get { return totalFiles; } set { totalFiles = value; } }

        public int Count { get { return itemsToProcess.Count; } }

        public Collection<object> CompletedItems { get { return this.itemsCompleted; } }
        protected Collection<object> itemsToProcess = new Collection<object>();             //the items that need to be processed
        protected Collection<object> itemsCompleted = new Collection<object>();               //if the item has been completed we have the option to save it
        protected int totalFiles = 0;                                                   //the number of total fules

        protected String name = "task";
        protected Boolean taskRemovable = false;                       //Can one stop this job?
        protected Boolean trashWhenDone = true;                     //Save the processed items, or throw them away?

        /// <summary>
        /// Must be set through Manager before addItemToList or addImagesToList is called.
        /// </summary>
        protected DispatchTaskManager manager;
        public abstract void processOneItem();
        public abstract void itemRemoved(object obj);

        #region PTS specific Code
        protected Boolean userVisible = true;                     //if true, then this will show up in the progress bar user interface.

        public Boolean VisibleToTheUser { get { return userVisible; } set { userVisible = value; } }
        #endregion
    }
}
