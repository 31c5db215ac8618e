namespace Microsoft.PhotoToolboxFoundation
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// The MRU List is a LIFO, limited to MruListSize entries.
    /// Emptiness is governed by the notion of empty content: e.g. different
    /// concepts for text box, array of bytes, or anytyhing else you want.
    /// <see cref="MruListString"/> for more.
    /// </summary>
    [System.Serializable]
    public class MruList<T>
    {
        // In case anybody wants to change it.
        public const int MruListSize = 8;

        /// <summary>
        /// The collection is observable so that a ComboBox bound to Stack updates when entries
        /// change.
        /// </summary>
        private ObservableCollection<T> stack = new ObservableCollection<T>();
        private string name;

        /// <summary>
        /// Provide indexed access to the mru list.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public T getValue(int idx)
        {
            return this.stack[idx];
        }

        /// <summary>
        /// The list contents, suitable for WPF binding.
        /// </summary>
        public ObservableCollection<T> Stack
        {
            get
            {
                return this.stack;
            }
            set
            {
                this.stack = value;
            }
        }

        /// <summary>
        /// The sole purpose of this is to name the mru collection.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
        
        /// <summary>
        /// Puts the value on top; a value already listed moves up, an empty one is not kept, and
        /// the oldest entries drop off past MruListSize.
        /// </summary>
        public void push(T value)
        {
            T kept = empty(value);
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(kept, default(T)))
            {
                return;
            }
            this.stack.Remove(kept);
            this.stack.Insert(0, kept);
            while (this.stack.Count > MruListSize)
            {
                this.stack.RemoveAt(this.stack.Count - 1);
            }
        }

        /// <summary>
        /// This represents the notion of empty for any type of T, e.g. 
        /// for a string it might be null.Length||"".Length
        /// for an array of bytes, T might be null - or Key not present
        /// or a developer defined value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>The "empty T"</returns>
        public virtual T empty(T value)
        {
            // The base type treats default(T) as empty; subclasses define their own emptiness.
            return default(T);
        }
    }
}
