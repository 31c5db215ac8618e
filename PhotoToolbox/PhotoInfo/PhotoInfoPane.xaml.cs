using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox.PhotoInfo
{
    /// <summary>
    /// The photo-info data pane; its controls are bound to the metadata by PhotoInfoBindings.xml.
    /// </summary>
    public partial class PhotoInfoPane : DataPane
    {
        public PhotoInfoPane()
        {
            InitializeComponent();
        }
    }
}
