using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// A pane that a unit supplies; the frame files it as a browser, system or data pane.
    /// </summary>
    public interface IPane
    {
    }

    /// <summary>
    /// A pane of the browser panel: one tab listing the image collection.
    /// </summary>
    public interface IBrowserPane : IPane
    {
        IPhotoToolboxBrowserController ToolboxController { get; set; }
        ObservableCollection<ToolboxImageFileProxy> Collection { get; set; }
        FrameworkElement VisualControl { get; }
        string VisualName { get; }
        /// <summary>
        /// A selection made by code; the pane shows it and hands it on like a user's selection.
        /// </summary>
        Collection<ToolboxImageFileProxy> NewSelection { set; }
        bool uxFocus { get; set; }
    }

    /// <summary>
    /// A pane reached from the Tools menu.
    /// </summary>
    public interface ISystemPane : IPane
    {
        IPhotoToolboxSystemController ToolboxController { get; set; }
        string VisualName { get; }
    }

    /// <summary>
    /// A pane of the data panel, bound to the metadata of the selected images by its fixups.
    /// </summary>
    public interface IDataPane : IPane
    {
        IPhotoToolboxDataController ToolboxController { get; set; }
        FrameworkElement VisualControl { get; }
        string VisualName { get; set; }
        string[] VisualNameHierarchy { get; set; }
        BitmapImage VisualImage { get; set; }
        Collection<MetadataAutoUxFixup> FixUps { get; }
        void loaded();
        void policyChanged();
        void selectionChanged(Collection<ToolboxImageFileProxy> selection, bool realChange);
        void selectionChanging(Collection<ToolboxImageFileProxy> selection, bool realChange);
        void createTemplate(Dictionary<string, object> values, Collection<ToolboxImageFileProxy> selection, bool currentVisible);
        bool metadataUpdate(ToolboxImageFileProxy image, int idx);
    }
}
