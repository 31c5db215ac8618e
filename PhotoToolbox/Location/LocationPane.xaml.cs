using System;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.ImageMetadata;
using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox.Location
{
    /// <summary>
    /// The location data pane. Its bindings fill the controls; the latitude and longitude typed
    /// by the user are turned into a LatLongDatum here, as the binding would hand LatLong a string.
    /// </summary>
    public partial class LocationPane : DataPane
    {
        /// <summary>
        /// The latitude and longitude text as the binding filled it for the current selection.
        /// </summary>
        private string shownLatLong = string.Empty;

        public LocationPane()
        {
            InitializeComponent();
        }

        public override void selectionChanged(Collection<ToolboxImageFileProxy> selection, bool realChange)
        {
            shownLatLong = latLongBox.Text;
        }

        /// <summary>
        /// Writes an edited latitude and longitude to every writable image of the selection that
        /// is being left; an empty box removes the location.
        /// </summary>
        public override void selectionChanging(Collection<ToolboxImageFileProxy> selection, bool realChange)
        {
            string text = latLongBox.Text.Trim();
            if (selection == null || text == shownLatLong.Trim())
            {
                return;
            }
            LatLongDatum datum = null;
            if (text.Length > 0)
            {
                string[] parts = text.Split(';');
                try
                {
                    if (parts.Length != 2)
                    {
                        throw new FormatException(text);
                    }
                    datum = new LatLongDatum(parts[0].Trim(), parts[1].Trim());
                }
                catch (Exception)
                {
                    controller.messageBox("The location \"" + text + "\" is not a latitude and longitude such as 37.4182; -122.0917", "Location", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            int idxLatLong = controller.Policy.getTagIndex("LatLong");
            foreach (ToolboxImageFileProxy image in selection)
            {
                if (!image.ReadOnly)
                {
                    image.Data[idxLatLong] = datum;
                }
            }
            shownLatLong = text;
        }
    }
}
