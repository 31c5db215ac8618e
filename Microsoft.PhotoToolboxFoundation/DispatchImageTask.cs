/*
 * Queues image proxies and hands them out one at a time. processOneItem raises DispatchTaskRaised
 * for the head of the queue, then drops it, and keeps it in CompletedItems when
 * TrashItemsWhenProcessed is false. The event handlers do the image work, while this class keeps
 * the queue and the counters. addImagesToList also asks the manager to launch its background
 * worker, but the constructor only fills the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.PhotoToolboxFoundation
{
    public class DispatchImageTask : DispatchTask
    {
        public DispatchImageTask()
        { }

        /// <summary>
        /// Adds to totalFiles, which starts at 0, instead of assigning it; no background worker is
        /// launched here.
        /// </summary>
        public DispatchImageTask(Collection<ToolboxImageFileProxy> imgs)
        {
            foreach (ToolboxImageFileProxy img in imgs)
            {
                this.itemsToProcess.Add(img);
            }
            this.totalFiles += imgs.Count;
        }

        public delegate void DispatchTaskRaisedDelegate(ToolboxImageFileProxy image);
        public event DispatchTaskRaisedDelegate DispatchTaskRaised;
        /// <summary>
        /// Requires a non-empty queue, since it reads index 0. Handlers run before the removal, so
        /// they still see the image in the queue.
        /// </summary>
        public override void processOneItem()
        {
            if(DispatchTaskRaised != null)
            {
                DispatchTaskRaised((ToolboxImageFileProxy)itemsToProcess[0]);
            }
            ToolboxImageFileProxy processedItem = (ToolboxImageFileProxy)itemsToProcess[0];
            this.itemsToProcess.Remove(processedItem);      //the event handler took care of any processing that needs to be done.
            if (!TrashItemsWhenProcessed)
            {
                this.itemsCompleted.Add(processedItem);
            }
        }

        public delegate void DispatchTaskImageRemovedDelegate(ToolboxImageFileProxy image);
        public event DispatchTaskImageRemovedDelegate DispatchTaskImageRemoved;
        /// <summary>
        /// DispatchTaskImageRemoved fires only when the object was actually queued; objects not in
        /// the queue are ignored.
        /// </summary>
        public override void itemRemoved(object obj)
        {
            if (this.itemsToProcess.Contains(obj))
            {
                this.itemsToProcess.Remove(obj);
                if (this.DispatchTaskImageRemoved != null)
                    this.DispatchTaskImageRemoved((ToolboxImageFileProxy)obj);
            }
        }
        
        /// <summary>
        /// Needs Manager to be assigned first, because the worker is launched through it.
        /// </summary>
        public void addImagesToList(Collection<ToolboxImageFileProxy> images)
        {
            foreach (ToolboxImageFileProxy img in images)
            {
                itemsToProcess.Add(img);
            }
            this.totalFiles += images.Count;
            this.manager.launchBackgroundWorker();
        }
    }
}
