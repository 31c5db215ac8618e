namespace PhotoToolbox {
    using Microsoft.ImageMetadata;
    using Microsoft.PhotoToolboxFoundation;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// A serializable name/value pair. The parameterless constructor lets a serializer create an
    /// instance and then set Name and Value.
    /// </summary>
    [Serializable]
    public class SerializableMetadataValue {
        private string  name;
        private object  obj;

        public SerializableMetadataValue ()
        {
        }

        public SerializableMetadataValue (string n, object v)
        {
            name = n;
            obj = v;
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public object Value {
            get { return obj; }
            set { obj = value; }
        }
    }

    public partial class DataPanel : UserControl {
        private IPhotoToolboxDataController           controller;
        private Collection<IDataPane>                 panes = new Collection<IDataPane>();
        private TreeView                              dataList;
        private TreeViewItem                          currentTvi;
        private IDataPane                             currentPane;
        private Collection<ToolboxImageFileProxy>     selection = new Collection<ToolboxImageFileProxy>();
        private BitmapImage                           defaultGif;

        public DataPanel ()
        {
            InitializeComponent();

            defaultGif = createImage("PhotoToolbox.GIF.null.gif");
        }

        private BitmapImage createImage (String iconName)
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // The name must match an embedded resource exactly. GetManifestResourceStream returns
            // null when it does not.
            bi.StreamSource = Assembly.GetAssembly(this.GetType()).GetManifestResourceStream(iconName);
            bi.EndInit();
            return (bi);
        }

        private Image createPanelImage (BitmapImage bi)
        {
            Image img = new Image();
            img.Source = bi;
            img.Width = 16;
            img.Height = 16;
            img.Margin = new Thickness(0, 0, 8, 0);
            img.HorizontalAlignment = HorizontalAlignment.Center;
            img.VerticalAlignment = VerticalAlignment.Center;
            return (img);
        }

        private TreeViewItem createTreeViewItem (string text, BitmapImage bi)
        {
            TreeViewItem tvi = new TreeViewItem();
            StackPanel sp = new StackPanel();
            tvi.Header = sp;
            sp.Orientation = Orientation.Horizontal;
            sp.HorizontalAlignment = HorizontalAlignment.Left;
            sp.Margin = new Thickness(0, 0, 8, 0);
            TextBlock tb = new TextBlock();
            tb.Text = text;
            tb.Foreground = Brushes.White;
            sp.Children.Add(createPanelImage(bi));
            sp.Children.Add(tb);
            tvi.Padding = new Thickness(0, 0, 8, 0);
            tvi.Background = Brushes.Transparent;
            // The style is looked up in this control's own Resources. The cast yields null when
            // the key is absent or is not a Style.
            tvi.Style = Resources["TreeViewItem"] as Style;
            return (tvi);
        }

        internal void start (IPhotoToolboxDataController cont, TreeView tv)
        {
            controller = cont;
            dataList = tv;
            //
            // Always have the 'root' column represent the task list, with a custom image
            //
            TreeViewItem tviRoot = createTreeViewItem("Tasks", createImage("PhotoToolbox.GIF.task.gif"));
            // Root reads item 0, so this task node must be the first and only top-level item.
            dataList.Items.Add (tviRoot);
        }

        //
        // This method uses the fully qualified VisualName to separate the name and display it as a hierarchy
        // It will either use the single image specified for the leaf node, or it will use a default container image
        //
        private void addTreeNode (TreeViewItem tvi, int level, IDataPane pane, string[] name, BitmapImage bi)
        {
            // start at the top, and descend through the hierarchy component names until the actual task is found,
            // else create the intermediate node
            TreeViewItem newTvi = null;

            foreach (TreeViewItem nextTvi in tvi.Items) {
                // Nodes are matched by the TextBlock at Children[1], which relies on the header
                // layout built by createTreeViewItem (image first, text second).
                if (((TextBlock) ((StackPanel) nextTvi.Header).Children[1]).Text.CompareTo(name[level]) == 0) {
                    newTvi = nextTvi;
                    break;
                }
            }

            if (newTvi == null) {
                // Only the last name component gets the pane's image. An existing intermediate
                // node is reused as is, so it keeps the default image even when a later pane ends
                // at that name.
                newTvi = createTreeViewItem(name[level], ((level+1) == name.Length) ? bi : defaultGif);
                tvi.Items.Add(newTvi);
                tvi.IsExpanded = true;
            }

            if (++level < name.Length) {
                addTreeNode(newTvi, level, pane, name, bi);
            } else {
                newTvi.Tag = pane;
                // If two panes share a full hierarchy, the later one overwrites Tag and adds a
                // second Selected handler to the same node.
                newTvi.Selected += new RoutedEventHandler(treeViewItem_DataTaskSelected);
            }
        }

        internal void addDataPane (IDataPane pane)
        {
            panes.Add(pane);
            // VisualNameHierarchy must hold at least one component. Level 0 is indexed
            // unconditionally.
            addTreeNode (Root, 0, pane, pane.VisualNameHierarchy, pane.VisualImage);
        }

        internal bool finalLoad (string defaultDataPaneName)
        {
            //
            // set to some default data pane...
            // prefer default requested; if not available revert to best available pane...
            // if no panes, just exit
            //
            TreeViewItem defaultTvi = findNode(Root, defaultDataPaneName);

            // findNode matches display text depth-first from Root, so it returns the first pane
            // node with that text.
            if ((defaultTvi == null) && (panes.Count > 0)) {
                defaultTvi = findNode (Root, panes[0].VisualName);
            }

            if (defaultTvi != null) {
                // Focus is set before IsSelected, so when Selected fires the node already equals
                // currentTvi and is ignored.
                dataFocusRequest(defaultTvi);
                defaultTvi.IsSelected = true;

                DependencyObject d = defaultTvi;
                // Walks up the parents expanding each one so the chosen node is visible. The walk
                // stops at the TreeView, which is not a TreeViewItem.
                while (d != null && d is TreeViewItem) {
                    defaultTvi = (TreeViewItem) d;
                    defaultTvi.Visibility = Visibility.Visible;
                    defaultTvi.IsExpanded = true;
                    d = defaultTvi.Parent;
                }

                return (true);
            }

            return (false);
        }

        internal void frameLoaded ()
        {
        }

        internal void shutdown ()
        {
            // reset up the state....
            //
            selectionChanging(controller.Selection, null);
        }

        internal bool Valid {
            get { return panes.Count > 0; }
        }
        internal string CurrentPane {
            // Throws while no pane has been focused, since currentPane is still null.
            get { return currentPane.VisualName; }
        }

        // The Root in the data panel corresponds to the single TreeViewItem under which all data panes
        // are attached.
        private TreeViewItem Root {
            get { return ((TreeViewItem) dataList.Items[0]); }
        }

        private TreeViewItem findNode (TreeViewItem tvi, string name)
        {
            // The Children.Count check keeps the index read from going out of range on headers
            // without an image and text pair. Only a node that holds a pane matches, not the
            // Tasks root or a category node.
            if (tvi.Tag is IDataPane && ((StackPanel) tvi.Header).Children.Count == 2 && ((TextBlock) ((StackPanel) tvi.Header).Children[1]).Text.CompareTo(name) == 0) {
                return tvi;
            }

            foreach (TreeViewItem nextTvi in tvi.Items) {
                TreeViewItem rtvi = findNode(nextTvi, name);
                if (rtvi != null) {
                    return (rtvi);
                }
            }
            return null;
        }

        internal void losingFocusForSystemEvent ()
        {
            //
            // save any changes from current selection...
            //
            saveOldSelectionState(controller.Selection);
        }

        internal bool dataFocusRequest (string name)
        {
            TreeViewItem tvi = findNode(Root, name);
            return dataFocusRequest(tvi);
        }

        private bool dataFocusRequest (TreeViewItem tvi)
        {
            //
            // if tvi == null, then not found...ignore
            // if tvi is current, then selection withing tab, ignore
            //
            if (tvi != null && tvi != currentTvi) {
                // This local hides the field of the same name. The field tracks the images that
                // have change handlers attached.
                Collection<ToolboxImageFileProxy> selection = controller.Selection;

                // The outgoing pane saves its state before the switch. This is skipped the first
                // time, when there is no pane yet.
                if (currentPane != null) {
                    selectionChanging(selection, null);
                }

                currentTvi = tvi;
                currentPane = (IDataPane) tvi.Tag;
                // Replaces this control's whole content with the pane's visual control.
                base.Content = currentPane.VisualControl;
                selectionChanged(selection);
            }

            // Returns true for any node that was found, even when it was already current and
            // nothing changed.
            return (tvi != null);
        }

        // Type argument is TreeViewItem because the item being selected might be a ListViewItem
        internal void treeViewItem_DataTaskSelected (object sender, RoutedEventArgs e)
        {
            dataFocusRequest(sender as TreeViewItem);
        }

        private void saveOldSelectionState (Collection<ToolboxImageFileProxy> oldSelection)
        {
            //
            // calling IDataPane.fixUpSave, then IDataPane.selectionChanging
            // fixUpSave is the FixUpFramework, not real data panes
            // The FixUpFramework only does fixups on NON-null lists
            //
            MetadataAutoUxFixup.saveAllDataAndState(currentPane.FixUps, oldSelection, null);
            // Fixups are saved before the pane is notified, and the pane receives the same old
            // selection.
            currentPane.selectionChanging(oldSelection, true);
        }

        private void image_MetadataValueChanged (ImageFileProxy image, int idx)
        {
            Object newData = image.Data[idx];
            //
            // retrieve the modified data, find it in the current pane
            // make sure pane is the active one
            //
            if (currentPane != null) {
                //
                // currentPane.MetadatavalueChanged will try to search the current pane for that
                // piece of data; if not found some other pane must have modified it
                //
                if (currentPane.metadataUpdate((ToolboxImageFileProxy) image, idx) == false) {
                    // Changes to images outside the current selection are not pushed to the pane.
                    if (controller.Selection.Contains((ToolboxImageFileProxy) image)) {
                        MetadataAutoUxFixup.updateTabData(controller.Selection, currentPane, (ToolboxImageFileProxy) image, idx);
                    }
                }
            }
        }

        private void tearDownImageEventList ()
        {
            foreach (ToolboxImageFileProxy image in selection) {
                // A new delegate instance removes the earlier one because delegates compare equal
                // by target and method.
                image.MetadataValueChanged -= new ImageFileProxy.MetadataValueChangedDelegate(image_MetadataValueChanged);
            }
            // Cleared after unhooking, so each image is unsubscribed only once.
            selection.Clear();
        }

        internal void saveTemplate (String filename)
        {
            Collection<ToolboxImageFileProxy> selection = controller.Selection;

            //
            // For each pane in our list, if that pane does not
            // already hold current image data (i.e., is not
            // the currentPane), manually sync that pane.  Then
            // permit that pane to process its own fixups and save
            // the resulting private metaData to a collective singleton
            //
            // Only do that if we actually have control of a
            // valid collection of images
            //
            if (selection.Count > 0) {
                Dictionary<string, Object> metaData = new Dictionary<string, Object>();

                foreach (IDataPane pane in panes) {

                    // first, sync it if it's not current
                    if (pane != currentPane) {
                        // Panes other than the current one are first filled from the selection,
                        // with false in place of the true that the active pane receives in
                        // selectionChanged.
                        MetadataAutoUxFixup.presentTabData(pane, selection);
                        pane.selectionChanged(selection, false);
                    }

                    // next, have it process its private fixups
                    MetadataAutoUxFixup.saveAllDataAndState(pane.FixUps, null, metaData);

                    // finally, tell it to process its own template-specific
                    // pane
                    pane.createTemplate(metaData, selection, pane == currentPane);
                }

                // Nothing is written when the selection is empty. All panes add their values to
                // one shared dictionary.
                SerializableMetadata.saveData(filename, metaData);
            }
        }

        /*
         *  this is a very primitive and arbitrary loader; an better, but far more
         * complex design would require a much more complex set of data buckets
         * that a particular pane could specify and register interest in.
         */
        internal void loadTemplate (String filename)
        {
            Collection<ToolboxImageFileProxy> selection = controller.Selection;

            if (selection.Count > 0) {
                Dictionary<string, Object> metaData = SerializableMetadata.loadData(filename);
                int idx;

                foreach (KeyValuePair<string, Object> kv in metaData) {
                    // Each key must map to a tag index known to the policy. The value is then
                    // written to every selected image.
                    idx = controller.Policy.getTagIndex(kv.Key);
                    foreach (ToolboxImageFileProxy image in selection) {
                        image.Data[idx] = kv.Value;
                    }
                }
            }
        }

        internal void selectionChanging (Collection<ToolboxImageFileProxy> oldSelection, Collection<ToolboxImageFileProxy> newSelection)
        {
            //
            // save any changes from current selection...
            //
            tearDownImageEventList();
            // Handlers are removed before saving, so the writes made while saving do not call back
            // into image_MetadataValueChanged. The newSelection argument is unused.
            saveOldSelectionState(oldSelection);
        }

        internal void selectionChanged (Collection<ToolboxImageFileProxy> images)
        {
            //
            // done if nothing actually changed and nothing is selected...
            // assume images not changed unless the identical identity/collection (no images added/lost/adjusted)
            //
            tearDownImageEventList();
            // The pane is filled from the images before it is told about the change, and only then
            // are handlers attached.
            MetadataAutoUxFixup.presentTabData(currentPane, images);
            currentPane.selectionChanged(images, true);

            foreach (ToolboxImageFileProxy image in images) {
                image.MetadataValueChanged += new ImageFileProxy.MetadataValueChangedDelegate(image_MetadataValueChanged);
                selection.Add(image);
            }
        }
    }
}
