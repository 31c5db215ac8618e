/*
 * Shows the image collection in thumbnailList and reports selections to the browser controller.
 * When the user changes the selection, a new collection is built from SelectedItems and passed to
 * browserSelectionChange. A selection set through NewSelection fills SelectedItems itself and
 * reports the given collection once. The selectingFromCode flag is shared by both paths and stops
 * the per-item change events raised during that filling from being reported.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox
{
    /// <summary>
    /// The browser pane that lists the images as previews with their overlays; the selection made
    /// here, by the user or through NewSelection, goes to the frame.
    /// </summary>
    public partial class Thumbnails : UserControl, IBrowserPane
    {
        private IPhotoToolboxBrowserController controller;
        private ObservableCollection<ToolboxImageFileProxy> collection;
        private bool focus;
        private bool selectingFromCode;

        public Thumbnails()
        {
            InitializeComponent();
        }

        public IPhotoToolboxBrowserController ToolboxController
        {
            get { return controller; }
            set { controller = value; }
        }

        public ObservableCollection<ToolboxImageFileProxy> Collection
        {
            get { return collection; }
            set
            {
                collection = value;
                // Binding ItemsSource to the observable collection makes the list follow images as
                // they are added and removed.
                thumbnailList.ItemsSource = value;
            }
        }

        public FrameworkElement VisualControl
        {
            get { return this; }
        }

        public string VisualName
        {
            get { return "Thumbnails"; }
        }

        public Collection<ToolboxImageFileProxy> NewSelection
        {
            set
            {
                selectingFromCode = true;
                thumbnailList.SelectedItems.Clear();
                foreach (ToolboxImageFileProxy image in value)
                {
                    thumbnailList.SelectedItems.Add(image);
                }
                selectingFromCode = false;
                // The selection is reported once here, with the caller's collection and after the
                // flag is cleared, rather than once for each item added above.
                controller.browserSelectionChange(value);
            }
        }

        public bool uxFocus
        {
            get { return focus; }
            set { focus = value; }
        }

        private void thumbnailList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the events raised by Clear and by each Add while NewSelection rewrites the
            // selection.
            if (selectingFromCode)
            {
                return;
            }
            Collection<ToolboxImageFileProxy> selection = new Collection<ToolboxImageFileProxy>();
            foreach (ToolboxImageFileProxy image in thumbnailList.SelectedItems)
            {
                selection.Add(image);
            }
            controller.browserSelectionChange(selection);
        }
    }
}
