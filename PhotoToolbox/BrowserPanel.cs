/*
 * Hosts each browser pane as a tab in browseTabControl, tracks which pane is current, and shows a
 * status line plus an expandable list for the controller's bad files. start must run first to
 * store the controller. addBrowserPane is called once per pane. finalLoad then selects a default
 * tab and subscribes to the controller's image and bad-file collections. currentBrowser is shared
 * by changeBrowser, the tab GotFocus handler and selectionChangingFromCode, so whichever ran last
 * decides which pane receives selections.
 */
namespace PhotoToolbox {
    using Microsoft.PhotoToolboxFoundation;
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows.Controls;
    using System.Windows;

    public partial class BrowserPanel : UserControl {
        /// <summary>
        /// Pairs a pane with the tab that shows it, so a focused or selected tab can be traced back
        /// to its pane by reference.
        /// </summary>
        private class BrowserItem {
            internal IBrowserPane   pane;
            internal TabItem        tab;
        }

        private IPhotoToolboxBrowserController   controller;
        /// <summary>
        /// Kept in the same order as the tabs were added, so browsers[0] is the first pane added.
        /// </summary>
        private Collection<BrowserItem>          browsers = new Collection<BrowserItem>();
        /// <summary>
        /// Null until finalLoad selects a tab or a tab receives focus.
        /// </summary>
        private BrowserItem                      currentBrowser;

        public BrowserPanel ()
        {
            InitializeComponent();
        }

        internal void start (IPhotoToolboxBrowserController cont)
        {
            controller = cont;
        }

        internal void addBrowserPane (IBrowserPane pane)
        {
            BrowserItem browser = new BrowserItem();

            FrameworkElement uc = pane.VisualControl;
            uc.HorizontalAlignment = HorizontalAlignment.Stretch;
            uc.VerticalAlignment = VerticalAlignment.Stretch;
            browser.tab = new TabItem ();
            browser.tab.Header = pane.VisualName;
            browser.tab.Content = uc;
            // This handler is how a user's tab click becomes the current browser.
            browser.tab.GotFocus += new RoutedEventHandler(browserTab_GotFocus);
            browser.pane = pane;

            browseTabControl.Items.Add (browser.tab);
            browsers.Add (browser);
        }

        internal void finalLoad (string defaultPane)
        {
            // Falls back to the first pane when the default name is empty or matches no pane. The
            // count check short-circuits, so nothing is indexed when there are no tabs.
            if ((browseTabControl.Items.Count > 0) && !changeBrowser(defaultPane)) {
                changeBrowser(browsers[0]);
            }

            // Reads the controller stored by start, so start must have been called before this.
            controller.Images.BadFiles.CollectionChanged += new NotifyCollectionChangedEventHandler(badFiles_CollectionChanged);
            controller.Images.Collection.CollectionChanged += new NotifyCollectionChangedEventHandler(imagesCollection_CollectionChanged);
            // Binding the list here makes badFilesListView.Items.Count, used by updateFilesStatus,
            // follow the BadFiles count.
            badFilesListView.ItemsSource = controller.Images.BadFiles;
        }

        internal void frameLoaded ()
        {
        }

        internal void shutdown ()
        {
        }

        internal bool Valid {
            get { return (browseTabControl.Items.Count > 0 && browseTabControl.SelectedIndex > -1); }
        }

        private void imagesCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only sets the text when images exist and none are bad. Every other status text comes
            // from updateFilesStatus when BadFiles changes.
            if ((controller.Images.Collection.Count > 0) && (controller.Images.BadFiles.Count == 0)) {
                numBadFiles.Text = "(all images valid)";
            }
        }

        private void badFiles_CollectionChanged (Object sender, NotifyCollectionChangedEventArgs e)
        {
            updateFilesStatus();
        }

        internal void updateFilesStatus ()
        {
            int numErrors = badFilesListView.Items.Count;

            if (numErrors > 0) {
                // Singular or plural by count: 1 gives "1 error message." and 3 gives "3 error
                // messages."; with 40 percent loaded, "(40% files loaded)" is appended with no
                // space.
                numBadFiles.Text = numErrors + " error message" + ((numErrors == 1) ? "." : "s.");
                if (controller.FilesLoaded < 100) {
                    numBadFiles.Text += "(" + controller.FilesLoaded + "% files loaded)";
                }
                badFilesShowLink.Visibility = Visibility.Visible;
                // Height is set together with Visibility, so the link takes a 24-pixel row only
                // while there are errors.
                badFilesShowLink.Height = 24;
            } else {
                badFilesShowLink.Visibility = Visibility.Collapsed;
                badFilesShowLink.Height = 0;
                badFilesScrollView.Visibility = Visibility.Collapsed;
                badFilesScrollView.Height = 0;

                if (controller.FilesLoaded < 100) {
                    numBadFiles.Text = "(" + controller.FilesLoaded + "% files loaded)";
                } else {
                    numBadFiles.Text = "(all images valid)";
                }
            }
        }

        internal void losingFocusForSystemEvent ()
        {
        }

        internal void selectionChangingFromCode (Collection<ToolboxImageFileProxy> newSelection)
        {
            // currentBrowser must already be set by finalLoad or by a tab gaining focus before a
            // selection is pushed here.
            currentBrowser.pane.NewSelection = newSelection;
        }

        //
        // Toolbox can independently request/force a data pane transition.
        // This will return false IFF the pane was not found in the list
        // of currently loaded panes.
        //
        internal bool changeBrowser (string browserName)
        {
            // if name not available...
            if (!string.IsNullOrEmpty(browserName)) {
                foreach (BrowserItem b in browsers) {
                    // The first pane whose VisualName compares equal wins; a later pane with the
                    // same name is never reached.
                    if (b.pane.VisualName.CompareTo(browserName) == 0) {
                        return (changeBrowser(b));
                    }
                }
            }

            return (false);
        }

        private bool changeBrowser (BrowserItem browser)
        {
            // The tab is selected only when it is not already, for example the first tab, which
            // the tab control selects when it is added; either way it becomes the current browser.
            if (browseTabControl.SelectedItem != browser.tab) {
                browseTabControl.SelectedItem = browser.tab;
            }
            currentBrowser = browser;

            return (true);
        }

        private void browserTab_GotFocus (object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles, so focus moving among controls inside the current tab also reaches
            // this handler; returning here keeps that pane's uxFocus from being cleared.
            if (currentBrowser != null) {
                if (currentBrowser.tab == (TabItem) sender) {
                    return;
                }

                // The old pane loses its focus flag before the matching new pane gets it, so both
                // are never flagged at once.
                currentBrowser.pane.uxFocus = false;
            }

            foreach (BrowserItem b in browsers) {
                if (b.tab == (TabItem) sender) {
                    b.pane.uxFocus = true;
                    currentBrowser = b;
                    break;
                }
            }
        }

        private void badFilesList_HyperlinkClick (object sender, RoutedEventArgs e)
        {
            // The list's visibility follows its scroll view, so this tells whether details are
            // currently shown.
            bool showing = badFilesListView.IsVisible;

            if (showing) {
                badFilesScrollView.Visibility = Visibility.Collapsed;
                badFilesScrollView.Height = 0;
                badFilesShowLink.Content = "Show Details";
            } else {
                badFilesScrollView.Visibility = Visibility.Visible;
                badFilesShowLink.Content = "Hide Details";
                // Height is one 24-pixel row more than the item count, capped at six rows. For
                // example, 2 items give (2+1)*24 = 72, and 5 or more give 144.
                int extra = badFilesListView.Items.Count;
                if (extra < 5) {
                    badFilesScrollView.Height = ((extra+1) * 24);
                } else {
                    badFilesScrollView.Height = (6 * 24);
                }
            }
        }
    }
}
