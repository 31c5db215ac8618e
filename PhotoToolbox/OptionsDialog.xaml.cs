using System.Windows;
using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox
{
    /// <summary>
    /// Tools > Options: the three overlay switches of the thumbnails, each with its icon.
    /// </summary>
    public partial class OptionsDialog : Window
    {
        public OptionsDialog()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get { return readOnlyCheck.IsChecked == true; }
            set { readOnlyCheck.IsChecked = value; }
        }

        public bool Gps
        {
            get { return gpsCheck.IsChecked == true; }
            set { gpsCheck.IsChecked = value; }
        }

        public bool Dirty
        {
            get { return dirtyCheck.IsChecked == true; }
            set { dirtyCheck.IsChecked = value; }
        }

        /// <summary>
        /// The image list whose overlay icons the switches show.
        /// </summary>
        public ImageList IconMaster
        {
            set
            {
                dirtyIcon.Source = value.overlay(ImageList.ICONOVERLAY_DIRTY);
                readOnlyIcon.Source = value.overlay(ImageList.ICONOVERLAY_READONLY);
                gpsIcon.Source = value.overlay(ImageList.ICONOVERLAY_GPS);
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
