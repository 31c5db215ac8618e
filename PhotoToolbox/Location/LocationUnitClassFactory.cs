using System.Reflection;
using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox.Location
{
    /// <summary>
    /// The location unit: its data pane shows and edits where the selected images were taken.
    /// </summary>
    public class LocationUnitClassFactory : UnitClassFactory
    {
        public LocationUnitClassFactory()
        {
            LocationPane pane = new LocationPane();
            pane.ClassFactory = this;
            panes = new IPane[] { pane };
            MetadataAutoUxFixup.loadPaneControls(Assembly.GetExecutingAssembly().GetManifestResourceStream("PhotoToolbox.Location.LocationBindings.xml"), new IDataPane[] { pane });
        }
    }
}
