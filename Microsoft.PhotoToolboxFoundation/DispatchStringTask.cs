/*
 * Specializes DispatchTask for string items. Each processed item is passed to the raised event,
 * and an item withdrawn before processing is passed to the removed event. Subscription goes
 * through synchronized accessors, which lock on the task instance.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.ImageMetadata;

namespace Microsoft.PhotoToolboxFoundation
{
    public class DispatchStringTask : DispatchTask
    {
        public delegate void DispatchStringTaskRaisedDelegate(string str);

        private event DispatchStringTaskRaisedDelegate stringTaskRaised;

        public event DispatchStringTaskRaisedDelegate DispatchStringTaskRaised
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { stringTaskRaised += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { stringTaskRaised -= value; }
        }

        /// <summary>
        /// Takes the item at the head of the queue, so it may only be called while items remain.
        /// The item is cast to string before the event fires, then kept in itemsCompleted unless
        /// trashWhenDone is set.
        /// </summary>
        public override void processOneItem()
        {
            object item = itemsToProcess[0];
            if (stringTaskRaised != null)
            {
                stringTaskRaised((string)item);
            }
            itemsToProcess.Remove(item);
            if (!trashWhenDone)
            {
                itemsCompleted.Add(item);
            }
        }

        public delegate void DispatchStringTaskRemovedDelegate(string str);

        private event DispatchStringTaskRemovedDelegate stringTaskRemoved;

        public event DispatchStringTaskRemovedDelegate DispatchStringTaskRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { stringTaskRemoved += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { stringTaskRemoved -= value; }
        }


        /// <summary>
        /// Only pending items are removed and reported; an item already processed stays in
        /// itemsCompleted and raises no event.
        /// </summary>
        public override void itemRemoved(object obj)
        {
            if (itemsToProcess.Contains(obj))
            {
                itemsToProcess.Remove(obj);
                if (stringTaskRemoved != null)
                {
                    stringTaskRemoved((string)obj);
                }
            }
        }
    }
}
