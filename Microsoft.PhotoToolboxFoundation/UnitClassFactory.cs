namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// The base of the units: a unit creates its panes, the frame files them, then tells the unit
    /// it is loaded and, at exit, to shut down.
    /// </summary>
    public class UnitClassFactory
    {
        protected IPane[] panes;

        /// <summary>
        /// The unit interface version; the frame stamps it into the user settings.
        /// </summary>
        public static float Version
        {
            get { return 1f; }
        }

        public IPane[] Panes
        {
            get { return panes; }
        }

        /// <summary>
        /// Binds the controls of each data pane, now that the frame has filed it, and gives each
        /// binding that asks for one its most-recently-used list.
        /// </summary>
        public virtual void loaded(IPhotoToolboxController controller)
        {
            foreach (IPane pane in panes)
            {
                IDataPane dataPane = pane as IDataPane;
                if (dataPane == null)
                {
                    continue;
                }
                dataPane.loaded();
                foreach (MetadataAutoUxFixup fixup in dataPane.FixUps)
                {
                    if (fixup.MruDriver && fixup.Control is System.Windows.Controls.ComboBox)
                    {
                        MruListString mru = new MruListString();
                        mru.Name = fixup.MetadataItemName;
                        fixup.Mru = mru;
                    }
                }
            }
        }

        public virtual void shutdown()
        {
        }
    }
}
