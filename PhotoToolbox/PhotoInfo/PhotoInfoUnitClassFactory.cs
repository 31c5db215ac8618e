using System.Reflection;
using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox.PhotoInfo
{
    /// <summary>
    /// The photo-info unit: its data pane shows and edits the description, rating, date and
    /// camera settings of the selected images.
    /// </summary>
    public class PhotoInfoUnitClassFactory : UnitClassFactory
    {
        public PhotoInfoUnitClassFactory()
        {
            PhotoInfoPane pane = new PhotoInfoPane();
            pane.ClassFactory = this;
            panes = new IPane[] { pane };
            MetadataAutoUxFixup.loadPaneControls(Assembly.GetExecutingAssembly().GetManifestResourceStream("PhotoToolbox.PhotoInfo.PhotoInfoBindings.xml"), new IDataPane[] { pane });
        }
    }
}
