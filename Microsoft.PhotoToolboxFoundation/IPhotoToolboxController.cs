using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.ImageMetadata;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// What the frame offers every pane and the image list.
    /// </summary>
    public interface IPhotoToolboxController
    {
        void messageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon);
        void error(Collection<ToolboxImageFileProxy> naughty, ImageFileProxyErrorDescription ifpeDesc);
        void activateBrowserPane(string browserPaneName);
        void activateDataPane(string dataPaneName);
        MenuItem getFrameMenu(PhotoToolboxFrameMenu id);
        void systemEvent();
        string ApplicationName { get; }
        float Version { get; }
        ImageList Images { get; }
        MetadataPolicy Policy { get; }
        Collection<ToolboxImageFileProxy> Selection { get; set; }
    }

    /// <summary>
    /// What the frame offers browser panes: the load progress and the user's selection.
    /// </summary>
    public interface IPhotoToolboxBrowserController : IPhotoToolboxController
    {
        int FilesLoaded { get; }
        void browserSelectionChange(Collection<ToolboxImageFileProxy> newSelection);
    }

    /// <summary>
    /// What the frame offers data panes.
    /// </summary>
    public interface IPhotoToolboxDataController : IPhotoToolboxController
    {
    }

    /// <summary>
    /// What the frame offers system panes.
    /// </summary>
    public interface IPhotoToolboxSystemController : IPhotoToolboxController
    {
    }
}
