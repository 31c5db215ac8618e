using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox
{
    /// <summary>
    /// The program's own unit: it supplies the Thumbnails browser pane.
    /// </summary>
    public class ToolboxUnitClassFactory : UnitClassFactory
    {
        public ToolboxUnitClassFactory()
        {
            panes = new IPane[] { new Thumbnails() };
        }
    }
}
