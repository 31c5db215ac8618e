/*
 * Main WPF window of the photo toolbox. It starts up, loads pane units, opens image files, saves
 * or closes them, arranges its two panes and shuts down. The constructor reads saved user
 * settings, builds the image list and task master, registers a background file-load task, and
 * starts the data and browser panes. It then asks three unit class factories for panes, which are
 * wired into menus, and loads any files named on the command line. Opening, drag-and-drop and the
 * command line all feed paths into the file-load task. Saving runs a modal per-image task that
 * collects failures. Closing the window prompts for unsaved work, and on acceptance user settings
 * are written back.
 */
namespace PhotoToolbox
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Microsoft.ImageMetadata;
    using Microsoft.PhotoToolboxFoundation;
    using Microsoft.Win32;

    public partial class PhotoToolboxFrame : System.Windows.Window, IPhotoToolboxBrowserController, IPhotoToolboxDataController, IPhotoToolboxSystemController
    {
        /// <summary>
        /// Used as the message-box caption; the title bar uses its own literal prefix in setTitle.
        /// </summary>
        private const string applicationName = "Pro Photo Tools";
        /// <summary>
        /// Factories in load order, kept so shutdown can call each one's shutdown.
        /// </summary>
        private Collection<UnitClassFactory> classFactories = new Collection<UnitClassFactory>();
        /// <summary>
        /// Backing value for FilesLoaded; starts at 100 and is replaced only through the internal
        /// setter.
        /// </summary>
        private int filesLoaded = 100;
        /// <summary>
        /// Cleared by badQuit; when false, the save prompt offers no Cancel, so a failing start
        /// cannot be stopped from closing.
        /// </summary>
        private bool alive = true;
        ToolboxFrameUserSettings userSettings = null;
        ToolboxImageList images;
        /// <summary>
        /// Characters already used as menu access keys by AddUniqueUnderscore; it only grows, so
        /// each new data pane gets a letter not used before.
        /// </summary>
        private string lettersUsed = "";
        /// <summary>
        /// One long-lived task that every open path, drop and command-line argument is queued on;
        /// it is registered with taskMaster once in the constructor.
        /// </summary>
        protected DispatchStringTask fileLoadTask = new DispatchStringTask();
        VisibleTaskMaster taskMaster;
        string lastDirectoryUsed;
        /// <summary>
        /// Images that could not be saved in the current save run; it is non-null only between
        /// saveFiles and saveFilesTask_DispatchJobComplete.
        /// </summary>
        Collection<ToolboxImageFileProxy> naughtySaveFiles;

        // Construct toolbox frame
        public PhotoToolboxFrame()
        {
            // Do not load twice
            if (System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                // Any second process with the same name counts as another instance, so this copy
                // stops before building any UI.
                MessageBox.Show("You can only have one instance of Pro Photo Tools running at once. Please open the images in the other instance");
                Close();
                return;
            }
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                MessageBox.Show("The User Interface controls failed to load. Please run setup again\n" + e.Message, "Pro Photo Tools", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
                return;
            }
            try
            {
                // Load user settings. These will also contain the names of the active
                // data and browser panes.
                userSettings = (ToolboxFrameUserSettings)ApplicationState.loadUserSettings(typeof(ToolboxFrameUserSettings), "ToolboxFrame");
                
                // A null result means no settings were stored yet, so defaults are used.
                if (userSettings == null)
                {
                    userSettings = new ToolboxFrameUserSettings();
                }
                else
                {
                    // Something bad has happened if the settings version number
                    // is larger than the dll version number. We could downgrade
                    // some of the settings if they are lesser versions, but we
                    // choose to quit here.
                    if (userSettings.Version > Version)
                    {
                        // Newer stored settings cannot be read safely by this build, so the window
                        // closes instead of overwriting them.
                        badQuit("Bad version number in user settings");
                        Close();
                        return;
                    }
                }
                // Stamping the current version here means the file written at shutdown carries
                // this build's number.
                userSettings.Version = Version;
                setTitle(String.Format("(version {0})", Version));

                // These handlers toggle images.WindowActive so overlays follow window focus.
                Activated += PhotoToolboxFrame_Activated;
                Deactivated += PhotoToolboxFrame_Deactivated;

                // Collections
                taskMaster = new VisibleTaskMaster(this);
                // The image list needs the task master, so taskMaster must be created first.
                images = new ToolboxImageList(taskMaster, this);

                // File load task
                taskMaster.addTask(fileLoadTask);

                // Metadata policy
                MetadataAutoUxFixup.setPolicy(Policy);
                // The policy is fixed before icon indexes are taken from it and before any image
                // is attached.
                Policy.PayForward = true;
                ToolboxImageFileProxy.setIconIndexes(Policy);
                images.DirtyOverlay = userSettings.DirtyOverlay;
                images.Gps = userSettings.GpsOverlay;
                images.ReadOnly = userSettings.ReadOnlyOverlay;
                lastDirectoryUsed = userSettings.LastDirectory;
                // Without a list of image types no file can be attached, so startup is abandoned.
                if (!images.buildImageTypeList())
                {
                    badQuit("Can not load image type list");
                    Close();
                    return;
                }

                // Handlers are attached before units or command-line files are loaded, so nothing
                // queued later is missed.
                fileLoadTask.DispatchStringTaskRaised += fileLoadTask_DispatchTaskRaised;
                fileLoadTask.DispatchJobComplete += fileLoadTask_DispatchJobComplete;
                fileLoadTask.Name = "File Load";
                // The panes must be started before loadUnits, because loadNamespace adds unit
                // panes to them.
                dataPane.start(this, dataPaneList);
                browserPane.start(this);

                if (!loadUnits())
                {
                    // Unlike the other failure paths, the constructor carries on after this;
                    // badQuit itself has already called Close.
                    badQuit("can not load any units");
                }

                // Index 0 is the executable path, so only arguments from index 1 on are treated as
                // files or folders.
                string[] commandLineArgs = Environment.GetCommandLineArgs();
                if (commandLineArgs.Length > 1)
                {
                    // Try drag and drop loading first.
                    string[] args2 = new string[commandLineArgs.Length - 1];
                    for (int i = 1; i < commandLineArgs.Length; i++)
                    {
                        args2[i - 1] = commandLineArgs[i];
                    }
                    try
                    {
                        // The folder of the first argument becomes the open-dialog start folder. A
                        // bare name such as "a.jpg" has an empty directory, so the current
                        // directory is used instead. A relative one such as "pics\a.jpg" is made
                        // absolute.
                        lastDirectoryUsed = Path.GetDirectoryName(args2[0]);
                        if (String.IsNullOrEmpty(lastDirectoryUsed))
                        {
                            lastDirectoryUsed = Environment.CurrentDirectory;
                        }
                        else
                        {
                            lastDirectoryUsed = Path.GetFullPath(lastDirectoryUsed);
                        }
                    }
                    catch
                    {
                        // oh well, at least we tried
                    }

                    // Runs even if working out the folder threw, since the paths themselves may
                    // still load.
                    loadFiles(args2);
                }
                // This is an experiment, but I don't think users really need to do this nearly as
                // often as we thought they would.
                fileMenu.Items.Remove(loadTemplateMenuItem);
                // Both template items are taken out of the File menu, so their handlers can only
                // be reached through other bindings.
                fileMenu.Items.Remove(saveTemplateMenuItem);
            }
            catch (Exception e)
            {
                // Any exception during setup ends in this message and a close, whatever step it
                // came from.
                MessageBox.Show("The Pro Photo Toolbox failed to load. Please run setup again\n" + e.Message, "Pro Photo Tools", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
            }
        }

        /// <summary>
        /// Order matters: panes are wired in first, the factory is then recorded for shutdown, and
        /// only then is it told it is loaded.
        /// </summary>
        void loadClassFactory(UnitClassFactory ucf)
        {
            loadNamespace(ucf);
            classFactories.Add(ucf);
            ucf.loaded(this);
        }

        // Load units
        bool loadUnits()
        {
            // Both keys are opened in the try and closed in finally, whether loading succeeds or
            // throws.
            Microsoft.Win32.RegistryKey subKey = null;
            Microsoft.Win32.RegistryKey productKey = null;
            bool loaded = false;

            try
            {
                subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Pro Photo Tools\Assemblies");
                productKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Pro Photo Tools");

                // The three factories load in this fixed order, which is also the order of their
                // panes in the menus.
                UnitClassFactory ucf = new ToolboxUnitClassFactory();  // Image types
                loadClassFactory(ucf);
                ucf = new Location.LocationUnitClassFactory();
                loadClassFactory(ucf);
                ucf = new PhotoInfo.PhotoInfoUnitClassFactory();
                loadClassFactory(ucf);

                // Set once the factories load; the pane checks below call badQuit but do not
                // change this result.
                loaded = true;

                // Now set up the visible state that we want.
                string initialBrowserPane = "Thumbnails";

                // If the user did not start with a command line request, call up the 
                // default set from last time.
                if (Environment.GetCommandLineArgs().Length <= 1 && productKey != null)
                {
                    // A missing value falls back to String.Empty, so the "Thumbnails" default
                    // survives.
                    string chosenInitial = (string)productKey.GetValue("BrowserActivePane", String.Empty);
                    if (!String.IsNullOrEmpty(chosenInitial))
                    {
                        initialBrowserPane = chosenInitial;
                    }
                }

                browserPane.finalLoad(initialBrowserPane);
                // The data pane saved in user settings wins; the registry value is used only when
                // that is empty.
                string initialDataPane = userSettings.CurrentDataPane;
                if (String.IsNullOrEmpty(initialDataPane) && productKey != null)
                {
                    string chosenInitial = (string)productKey.GetValue("DataActivePane", String.Empty);
                    if (!String.IsNullOrEmpty(chosenInitial))
                    {
                        initialDataPane = chosenInitial;
                    }
                }
                // A false result leaves the browser pane as the only content and is reported with
                // a message rather than a quit.
                if (!dataPane.finalLoad(initialDataPane))
                {
                    MessageBox.Show("Need to make the browser pane full screen");
                }

                if (!browserPane.Valid)
                {
                    badQuit("There is no browser unit loaded, can not continue");
                }
                else if (!dataPane.Valid)
                {
                    badQuit("There is no data unit loaded, can not continue");
                }
            }
            catch (Exception)
            {
                // Any exception, including one from a factory's loaded call, makes the caller
                // treat unit loading as failed.
                return false;
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                }
                if (productKey != null)
                {
                    productKey.Close();
                }
            }
            return loaded;
        }

        // Set frame title
        private void setTitle(string title)
        {
            this.Title = "Pro Photo Tools - " + title;
        }

        // Add unique underscore
        private string AddUniqueUnderscore(string strIn)
        {
            // Declared outside the loop so the assert can see where the scan stopped.
            int i;
            string strRet = null;

            // Picks the first character not yet used as an access key and puts "_" before it. For
            // example, with lettersUsed = "L", "Location" becomes "L_ocation" and lettersUsed
            // becomes "Lo". The check is case-sensitive.
            for (i = 0; i < strIn.Length; i++)
            {
                char ch = strIn[i];
                if (lettersUsed.IndexOf(ch) == -1)
                {
                    strRet = strIn.Substring(0, i) + "_";
                    strRet += strIn.Substring(i, strIn.Length - i);
                    lettersUsed = lettersUsed + ch;
                    break;
                }
            }
            // If every character is already taken, the loop ends with i equal to the length and
            // strRet stays null.
            Microsoft.ImageMetadata.DebugEx.Assert(i < strIn.Length, "Never found a unique character");
            return strRet;
        }

        // Load namespace
        private void loadNamespace (UnitClassFactory classFactory)
        {
            // Each pane is routed by the first interface it matches: browser panes are tested
            // before system panes, and system panes before data panes.
            IPane[] panes = classFactory.Panes;
            int i;
            IBrowserPane browserPane;
            ISystemPane systemPane;
            MenuItem item;
            IDataPane dataPane;
            MenuItem menuItem;

            if (panes == null || panes.Length == 0)
            {
                return;
            }
            for (i = 0; i < panes.Length; i++)
            {
                IPane pane = panes[i];
                if (pane is IBrowserPane)
                {
                    browserPane = (IBrowserPane)pane;
                    browserPane.ToolboxController = this;
                    // Browser panes share the frame's image collection rather than holding their
                    // own.
                    browserPane.Collection = images.Collection;
                    this.browserPane.addBrowserPane(browserPane);
                }

                else if (pane is ISystemPane)
                {
                    systemPane = (ISystemPane)pane;
                    item = new MenuItem();
                    systemPane.ToolboxController = this;
                    item.Header = systemPane.VisualName;
                    // Tools menu items for system panes are hooked to onMenuSystemPane, which has
                    // an empty body.
                    item.Click += this.onMenuSystemPane;
                    toolsMenu.Items.Add(item);
                }

                else if (pane is IDataPane)
                {
                    dataPane = (IDataPane)pane;
                    dataPane.ToolboxController = this;
                    this.dataPane.addDataPane(dataPane);

                    menuItem = new MenuItem();
                    // Data panes get a Tasks menu item with a unique access key; onTasksClick
                    // removes that underscore again to find the pane.
                    menuItem.Header = AddUniqueUnderscore(dataPane.VisualName);
                    menuItem.Click += this.onTasksClick;
                    tasksMenu.Items.Add(menuItem);
                }
            }
        }

        private void onTasksClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            Microsoft.ImageMetadata.DebugEx.Assert(item != null, "Called with not a menu item.");

            // Reverses AddUniqueUnderscore by dropping the first underscore. For example,
            // "L_ocation" gives "L" + "ocation" = "Location", which is passed to activateDataPane.
            // A visual name that already had an underscore before the inserted one would lose the
            // wrong one.
            string headerString = (string)item.Header;
            int underscoreIndex = headerString.IndexOf('_');
            Microsoft.ImageMetadata.DebugEx.Assert(underscoreIndex != -1, "Can't find the underscore.");
            string tabString = headerString.Substring(0, underscoreIndex);
            tabString = tabString + headerString.Substring(underscoreIndex + 1, headerString.Length - underscoreIndex - 1);
            activateDataPane(tabString);
        }

        // Load file task event handler
        private void fileLoadTask_DispatchTaskRaised(string filename)
        {
            // Called once for each queued path. Only the first file that attaches without an error
            // description is remembered, because later ones see CompletedItems already non-empty.
            BadFileDescriptor fd = images.attachImageFile(filename);
            if (fd.File != null && fd.Desc == null && fileLoadTask.CompletedItems.Count == 0)
            {
                fileLoadTask.CompletedItems.Add(fd.File);
            }
        }

        public bool fileLoadTask_DispatchJobComplete()
        {
            // Resets the task total, then selects the single file recorded during the run and
            // clears it for the next run.
            fileLoadTask.Total = 0;

            if (fileLoadTask.CompletedItems.Count > 0)
            {
                // The remembered file becomes the whole selection through the Selection setter,
                // which goes through the browser pane.
                Collection<ToolboxImageFileProxy> cif = new Collection<ToolboxImageFileProxy>();
                cif.Add((ToolboxImageFileProxy)fileLoadTask.CompletedItems[0]);
                Selection = cif;
                fileLoadTask.CompletedItems.Clear();
            }

            return false;
        }

        // Load files
        void loadFiles(string[] fileNames)
        {
            // Each name is loaded in turn, and folders are walked recursively by loadFile.
            foreach (string filename in fileNames)
            {
                loadFile(filename);
            }
        }

        public void loadFile(string filename)
        {
            // Recurses depth-first: files in a folder are queued before its subfolders are walked.
            // Any path that is not an existing directory is queued as a file, even if it does not
            // exist.
            if (Directory.Exists(filename))
            {
                DirectoryInfo di = new DirectoryInfo(filename);
                FileInfo[] files = di.GetFiles();
                DirectoryInfo[] dirs = di.GetDirectories();
                foreach (FileInfo fi in files)
                {
                    loadFile(fi.FullName);
                }
                foreach (DirectoryInfo dir in dirs)
                {
                    loadFile(dir.FullName);
                }
            }
            else
            {
                fileLoadTask.addItemToList(filename);
            }
        }

        // Save many files
        void saveFiles(Collection<ToolboxImageFileProxy> savees)
        {
            // A null argument means save every loaded image.
            if (savees == null)
            {
                savees = images.Collection;
            }
            ModalDispatchTaskManager ts = new ModalDispatchTaskManager(this);
            DispatchImageTask task = new DispatchImageTask(savees);
            task.DispatchTaskRaised += saveFilesTask_DispatchTaskRaised;
            task.DispatchJobComplete += saveFilesTask_DispatchJobComplete;
            task.Name = "Save Files";
            // A fresh failure list is created before the task runs, so the raised handler always
            // has one to add to.
            naughtySaveFiles = new Collection<ToolboxImageFileProxy>();

            // Runs the task in a modal dialog.
            ts.show(task);
        }

        // Save image file task event handler
        void saveFilesTask_DispatchTaskRaised(ToolboxImageFileProxy image)
        {
            // Read-only images are not written; they are listed as failures.
            if (image.ReadOnly)
            {
                naughtySaveFiles.Add(image);
                return;
            }
            try
            {
                image.commit();
            }
            catch (Exception)
            {
                // Like a read-only image, a failed one stays dirty.
                naughtySaveFiles.Add(image);
                return;
            }
            // Only reached after a successful commit: the overlay is refreshed and the units'
            // dirty state is cleared.
            image.onPropertyChanged("DirtyOverlay");
            image.unitDataCleanDirty();
        }

        bool saveFilesTask_DispatchJobComplete()
        {
            if (naughtySaveFiles.Count > 0)
            {
                string shortNames = "";
                // At most four names are listed. The loop adds the first count-1 names and then
                // the last entry of the whole list. For example, with six failures it shows names
                // 0, 1, 2 and 5, followed by the "... and more" text.
                int count = Math.Min(4, naughtySaveFiles.Count);

                for (int i = 0; i < count - 1; i++)
                {
                    shortNames += naughtySaveFiles[i].ShortName + ", ";
                }
                shortNames += naughtySaveFiles[naughtySaveFiles.Count - 1].ShortName;
                if (count < naughtySaveFiles.Count)
                {
                    shortNames += " ... and more files.  To see the full list please refer to the error list";
                }
                MessageBox.Show("The following files could not be saved: \n" + shortNames, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The list is dropped once it has been reported, ending this save run.
            naughtySaveFiles = null;

            return true;
        }

        // Query and save
        private bool querySaveFiles(Collection<ToolboxImageFileProxy> savees)
        {
            // Starts as No, so when nothing is dirty the method returns true without asking.
            MessageBoxResult answer = MessageBoxResult.No;
            
            int dirtyCount = images.dirty(savees);
            if (dirtyCount > 0)
            {
                // After badQuit there is no Cancel button, so the result can only be Yes or No and
                // the close cannot be refused.
                MessageBoxButton buttons = alive ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo;
                answer = MessageBox.Show(String.Format("You have information not written back to {0} image file(s). Do you want to save it now?", dirtyCount), applicationName, buttons);
                if (answer == MessageBoxResult.Yes)
                {
                    // Only the given collection is saved; the choice No leaves the images dirty
                    // and lets the caller go on.
                    saveFiles(savees);
                }
            }

            // Only Cancel blocks the caller. For example, with three dirty images, Yes saves them
            // and No discards, and both return true.
            return answer != MessageBoxResult.Cancel;
        }

        // Shutdown
        bool shutdown()
        {
            // The image list, panes and factories are shut down before the user is asked about
            // saving, so they are shut down even if the answer is Cancel.
            images.shutdown();

            dataPane.shutdown();
            browserPane.shutdown();

            foreach (UnitClassFactory ucf in classFactories)
            {
                ucf.shutdown();
            }
            bool shutdown = querySaveFiles(images.Collection);

            // Settings are written only when the close goes ahead. They are then set to null, so a
            // later call does not write them again.
            if (shutdown && userSettings != null)
            {
                userSettings.DirtyOverlay = images.DirtyOverlay;
                userSettings.GpsOverlay = images.Gps;
                userSettings.ReadOnlyOverlay = images.ReadOnly;
                userSettings.LastDirectory = lastDirectoryUsed;
                userSettings.CurrentDataPane = dataPane.CurrentPane;
                ApplicationState.saveUserSettings(userSettings, typeof(ToolboxFrameUserSettings), "ToolboxFrame");
                userSettings = null;
            }

            return shutdown;
        }

        // Bad quit
        private void badQuit(string message)
        {
            // Shows the message in a modal dialog, marks the frame as no longer alive and closes
            // it.
            CheckedMessageBox cmb = new CheckedMessageBox();

            cmb.Text = message;
            cmb.Title = applicationName;
            cmb.ShowDialog();
            alive = false;
            Close();
        }

        // Drag effect
        private void setDragEffect(DragEventArgs dea)
        {
            // Any file-drop payload is accepted here; what the files contain is checked only when
            // they are attached.
            if (dea.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                // It is a file drop drag and drop of a file type we (should eventually) understand.
                dea.Effects = DragDropEffects.All;
            }
            else
            {
                dea.Effects = DragDropEffects.None;
            }
            // Marked handled so the effect set here is the one that applies.
            dea.Handled = true;
        }

        // Setup layout
        private void setupNewLayout()
        {
            // Clears the grid's rows and columns and resets both panes and the splitter. NaN width
            // and height let WPF size them automatically, so the caller can then lay out a fresh
            // arrangement.
            this.bodyGrid.RowDefinitions.Clear();
            this.bodyGrid.ColumnDefinitions.Clear();

            this.dataPane.Width = Double.NaN;
            this.dataPane.Height = Double.NaN;
            this.browserPane.Width = Double.NaN;
            this.browserPane.Height = Double.NaN;
            this.gridSplitter.Width = Double.NaN;
            this.gridSplitter.Height = Double.NaN;
        }

        // Setup vert layout
        private void setUpVertLayout(int dataRow, int browserRow)
        {
            setupNewLayout();

            // One column and three rows: two Auto rows hold whichever pane is at the top and the
            // splitter, and the star row at index 2 takes the remaining height.
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition());
            gridSplitter.Height = 10;
            gridSplitter.ResizeDirection = GridResizeDirection.Rows;
            gridSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            gridSplitter.VerticalAlignment = VerticalAlignment.Center;

            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            bodyGrid.RowDefinitions.Add(rd);
            rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            bodyGrid.RowDefinitions.Add(rd);
            rd = new RowDefinition();
            rd.Height = new GridLength(100, GridUnitType.Star);
            bodyGrid.RowDefinitions.Add(rd);

            this.dataPane.SetValue(Grid.ColumnProperty, 0);
            this.gridSplitter.SetValue(Grid.ColumnProperty, 0);
            this.browserPane.SetValue(Grid.ColumnProperty, 0);
            // The splitter always sits in row 1. dataRow and browserRow are 0 or 2, and only the
            // pane in row 2 stretches.
            this.dataPane.SetValue(Grid.RowProperty, dataRow);
            this.gridSplitter.SetValue(Grid.RowProperty, 1);
            this.browserPane.SetValue(Grid.RowProperty, browserRow);

            // The splitter border is a top-to-bottom gradient from grey to black, reaching black
            // three quarters of the way down.
            LinearGradientBrush lgb = new LinearGradientBrush();
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(255, 136, 136, 136), 0));
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0, 0, 0), .75));
            lgb.StartPoint = new Point(0, 0);
            lgb.EndPoint = new Point(0, 1);
            gridSplitter.BorderBrush = lgb;
            gridSplitter.BorderThickness = new Thickness(10);
        }

        // Setup horiz layout
        private void setUpHorizLayout(int dataColumn, int browserColumn)
        {
            setupNewLayout();
            
            // One row and three columns: Auto, Auto and a star column at index 2 that takes the
            // remaining width.
            bodyGrid.RowDefinitions.Add(new RowDefinition());
            gridSplitter.Width = 10;
            gridSplitter.ResizeDirection = GridResizeDirection.Columns;

            ColumnDefinition col = new ColumnDefinition();
            col.Width = GridLength.Auto;
            bodyGrid.ColumnDefinitions.Add(col);
            col = new ColumnDefinition();
            col.Width = GridLength.Auto;
            bodyGrid.ColumnDefinitions.Add(col);
            col = new ColumnDefinition();
            col.Width = new GridLength(100, GridUnitType.Star);
            bodyGrid.ColumnDefinitions.Add(col);


            // The gradient runs left to right here, across the vertical splitter bar.
            LinearGradientBrush lgb = new LinearGradientBrush();
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(255, 136, 136, 136), 0));
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0, 0, 0), .75));
            lgb.StartPoint = new Point(0, 0);
            lgb.EndPoint = new Point(1, 0);
            gridSplitter.BorderBrush = lgb;
            gridSplitter.BorderThickness = new Thickness(10);

            gridSplitter.HorizontalAlignment = HorizontalAlignment.Center;
            gridSplitter.VerticalAlignment = VerticalAlignment.Stretch;
            this.dataPane.SetValue(Grid.RowProperty, 0);
            this.gridSplitter.SetValue(Grid.RowProperty, 0);
            this.browserPane.SetValue(Grid.RowProperty, 0);
            // The splitter is always column 1. The pane in column 2 stretches; the one in column 0
            // keeps its own width.
            this.dataPane.SetValue(Grid.ColumnProperty, dataColumn);
            this.gridSplitter.SetValue(Grid.ColumnProperty, 1);
            this.browserPane.SetValue(Grid.ColumnProperty, browserColumn);
        }

        // Event handlers
        private void onMenuData_L_Browse(object sender, RoutedEventArgs e)
        {
            // Data pane on the left in column 0, browser in column 2.
            setUpHorizLayout(0, 2);
        }

        private void onMenuData_R_Browse(object sender, RoutedEventArgs e)
        {
            // Browser on the left, data pane in the stretching right column.
            setUpHorizLayout(2, 0);
        }

        private void onMenuData_T_Browse(object sender, RoutedEventArgs e)
        {
            // Data pane on top in row 0, browser in the stretching bottom row.
            setUpVertLayout(0, 2);
        }

        private void onMenuData_B_Browse(object sender, RoutedEventArgs e)
        {
            // Browser on top, data pane in the stretching bottom row.
            setUpVertLayout(2, 0);
        }

        private void fileMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Pending edits are committed first, so the dirty checks below see them.
            systemEvent();
            bool saveSelection = false;
            bool saveAll = false;

            // first save all
            foreach (ToolboxImageFileProxy imageFile in images.Collection)
            {
                // The scan stops at the first dirty image. That enables Save All, and Save
                // Selected too if that image is selected; otherwise the selection is searched for
                // any dirty image.
                if (imageFile.Data.Dirty())
                {
                    saveAll = true;
                    if (images.Selection.Contains(imageFile))
                    {
                        saveSelection = true;
                        break;
                    }

                    // now try to find out if any in the selection are dirty
                    foreach (ToolboxImageFileProxy toSee in images.Selection)
                    {
                        if (toSee.Data.Dirty())
                        {
                            saveSelection = true;
                            break;
                        }
                    }
                    break;
                }
            }

            saveSelectedMenuItem.IsEnabled = saveSelection;
            saveAllMenuItem.IsEnabled = saveAll;

            // Close items depend only on whether anything is loaded or selected, not on dirty
            // state.
            closeAllMenuItem.IsEnabled = images.Collection.Count > 0;
            closeSelectedMenuItem.IsEnabled = images.Selection.Count > 0;
        }

        private void onMenuTemplateLoad(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Title = "Template Filename";
            ofd.Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*";
            ofd.FilterIndex = 0;
            ofd.RestoreDirectory = true;
            ofd.CheckFileExists = true;

            Nullable<bool> result = ofd.ShowDialog();
            // Only an accepted dialog loads the template into the data pane.
            if (result.Value)
            {
                dataPane.loadTemplate(ofd.FileName);
            }
        }

        private void onMenuTemplateSave(object sender, RoutedEventArgs e)
        {
            // Shown every time before the save dialog opens.
            MessageBox.Show("For production code, we should examine all the possible values and give the user a choice of which ones to save");

            SaveFileDialog sfd = new SaveFileDialog();

            sfd.Title = "Template Filename";
            sfd.Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*";
            sfd.FilterIndex = 0;
            sfd.RestoreDirectory = true;
            // CheckFileExists is off so a new template file name can be typed.
            sfd.CheckFileExists = false;

            Nullable<bool> result = sfd.ShowDialog();
            if (result.Value)
            {
                dataPane.saveTemplate(sfd.FileName);
            }
        }

        private void onMenuSystemPane(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// If the user does not cancel, the first loaded image outside the selection becomes the
        /// new selection before the selected images are removed. If all are selected, the new
        /// selection is empty.
        /// </summary>
        private void closeSelectedFiles()
        {
            if (this.querySaveFiles(Selection))
            {
                Collection<ToolboxImageFileProxy> cs = Selection;
                Collection<ToolboxImageFileProxy> cs2 = new Collection<ToolboxImageFileProxy>();

                foreach (ToolboxImageFileProxy tifn in Images.Collection)
                {
                    // The break makes the Count check redundant; at most one image is ever chosen.
                    if (!cs.Contains(tifn) && cs2.Count == 0)
                    {
                        cs2.Add(tifn);
                        break;
                    }
                }
                Selection = cs2;
                images.remove(cs);
            }
        }

        private void CloseCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // Keyboard and command routes commit pending edits first; the plain menu handler below
            // calls closeSelectedFiles without this step.
            systemEvent();
            closeSelectedFiles();
        }

        private void CloseCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is always enabled; an empty selection just means there is nothing to
            // close.
            e.CanExecute = true;
        }

        private void onMenuCloseSelected(object sender, RoutedEventArgs e)
        {
            closeSelectedFiles();
        }

        private void DoCloseAll()
        {

            // Queued loads are cleared before the prompt, so they are dropped even if the user
            // then cancels.
            fileLoadTask.clear(true, true);

            // On acceptance the selection is emptied before the images are removed, and the
            // bad-file list is cleared as well.
            if (this.querySaveFiles(images.Collection))
            {
                Collection<ToolboxImageFileProxy> cif = new Collection<ToolboxImageFileProxy>();
                Selection = cif;
                images.remove(images.Collection);
                images.BadFiles.Clear();
            }
        }

        private void CloseAllCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            systemEvent();
            DoCloseAll();
        }

        private void CloseAllCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onMenuCloseAll(object sender, RoutedEventArgs e)
        {
            DoCloseAll();
        }

        private void onMenuAbout(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Fabrikam Pro-Photo Tools\nVersion 1.0", ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void onMenuPrivacy(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Your privacy is important to us at Fabrikam.  To better protect your privacy we provide this disclosure explaining how information you choose to associate with your photographs is used "
                + "by the Fabrikam Pro Photo Tools software. The software allows you to save information about your photographs, and you may choose "
                + "to save certain information which may be personally identifiable in nature. To protect your privacy and security, you should only share or "
                + "exchange your photographs with personally identifiable information to trusted sources only.\n\n"
                + "If you choose to use the software’s Geotagging feature, then as part of the process we use the GPS coordinates and location strings associated "
                + "with your photographs to provide a map view of where the photographs were taken. Please be aware that this information is sent to a web "
                + "service to display a map view on your machine. To protect your privacy and security, do not use the map view feature if you are concerned "
                + "with this information being processed by a web service.\n", "Pro Photo Tools: About Privacy");
        }

        private void SaveAllCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // A null collection makes saveFiles save every loaded image.
            systemEvent();
            saveFiles(null);
        }

        private void SaveAllCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onMenuSaveAll(object sender, RoutedEventArgs e)
        {
            saveFiles(null);
        }

        private void SaveCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            systemEvent();
            // Saves just the current selection; saveFiles does not filter out clean images.
            saveFiles(Selection);
        }

        private void SaveCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onMenuSaveSelected(object sender, RoutedEventArgs e)
        {
            saveFiles(Selection);
        }

        private void DoMenuOpen()
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Title = "Open Images";
            ofd.InitialDirectory = lastDirectoryUsed;
            // Both filter entries are the same, so either index shows every file.
            ofd.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
            ofd.FilterIndex = 2;
            ofd.RestoreDirectory = false;
            // CheckFileExists is off, so typed names pass through and fail later, if at all, when
            // the file is attached.
            ofd.CheckFileExists = false;
            ofd.Multiselect = true;

            Nullable<bool> result = ofd.ShowDialog();
            if (result.Value)
            {
                loadFiles(ofd.FileNames);
                // The folder of the first selected file is remembered for the next dialog and for
                // the settings written at shutdown.
                lastDirectoryUsed = Path.GetDirectoryName(ofd.FileName);
            }
        }

        private void OpenCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            systemEvent();
            DoMenuOpen();
        }

        private void OpenCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onMenuOpen(object sender, RoutedEventArgs e)
        {
            DoMenuOpen();
        }

        private void onMenuExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void onMenuOptions(object sender, RoutedEventArgs e)
        {
            systemEvent();
            OptionsDialog od = new OptionsDialog();
            // The dialog starts from the current overlay flags, which are copied back only on OK.
            od.ReadOnly = images.ReadOnly;
            od.Gps = images.Gps;
            od.Dirty = images.DirtyOverlay;
            // The dialog is given the image list itself as its IconMaster.
            od.IconMaster = images;
            Nullable<bool> result = od.ShowDialog();
            if (result.Value)
            {
                images.ReadOnly = od.ReadOnly;
                images.Gps = od.Gps;
                images.DirtyOverlay = od.Dirty;
            }
        }

        private void onCleanBadFiles(object sender, RoutedEventArgs e)
        {
            // Empties the list of files that failed to attach, save or process, leaving loaded
            // images alone.
            images.BadFiles.Clear();
        }

        private void PhotoToolboxFrame_Deactivated(object sender, EventArgs e)
        {
            // lets not show overlays when the user is working with other applications
            images.WindowActive = false;
        }

        private void PhotoToolboxFrame_Activated(object sender, EventArgs e)
        {
            // lets not show overlays when the user is working with other applications
            images.WindowActive = true;
        }

        private void toolboxFrame_dragOverHandler(object sender, DragEventArgs dea)
        {
            setDragEffect(dea);
        }

        private void toolboxFrame_dragEnterHandler(object sender, DragEventArgs dea)
        {
            setDragEffect(dea);
        }

        private void toolboxFrame_dropHandler(object sender, DragEventArgs dea)
        {
            if (dea.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // The cast gives null if the payload is not a string array.
                string[] files = dea.Data.GetData(DataFormats.FileDrop, true) as string[];

                loadFiles(files);
                dea.Handled = true;
            }
        }

        private void toolboxFrame_frameLoaded(object sender, EventArgs e)
        {
            // Tell the panes the user interface is there
            browserPane.frameLoaded();
            // Browser pane first, then data pane, once the window's visuals exist.
            dataPane.frameLoaded();
        }

        private void toolboxFrame_frameClosing(object sender, CancelEventArgs e)
        {
            // A false result, from a Cancel at the save prompt, keeps the window open.
            if (!shutdown())
            {
                e.Cancel = true;
            }
        }

        // IPhotoToolboxBrowserController Implementation
        public int FilesLoaded
        {
            get
            {
                return filesLoaded;
            }
            // Each change also refreshes the browser pane's file status display.
            internal set
            {
                filesLoaded = value;
                browserPane.updateFilesStatus();
            }
        }

        public void activateBrowserPane(string browserPaneName)
        {
            this.browserPane.changeBrowser(browserPaneName);
        }

        public void activateDataPane(string dataPaneName)
        {
            // The data pane decides how to bring the named pane forward.
            this.dataPane.dataFocusRequest(dataPaneName);
        }

        public void messageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            // The frame is used as the owner, so the box is modal to this window.
            MessageBox.Show(this, message, caption, buttons, icon);
        }

        public void error(Collection<ToolboxImageFileProxy> naughty, ImageFileProxyErrorDescription ifpeDesc)
        {
            // Failing images are added to the image list's bad-file list with their error
            // description.
            images.addBadFiles(naughty, ifpeDesc);
        }

        public MenuItem getFrameMenu(PhotoToolboxFrameMenu id)
        {
            switch (id)
            {
            case PhotoToolboxFrameMenu.FILE_MENU:
                return fileMenu;
            case PhotoToolboxFrameMenu.VIEW_MENU:
                return viewMenu;
            case PhotoToolboxFrameMenu.TOOLS_MENU:
                return toolsMenu;
            case PhotoToolboxFrameMenu.HELP_MENU:
                return helpMenu;
            }
            // Any other menu id gives null, so callers must check it.
            return null;
        }

        public string ApplicationName
        {
            get { return applicationName; }
        }

        public float Version
        {
            // Maps the factory version to 1 only when it is exactly 1, and to 0 otherwise. The
            // constructor compares saved settings against this value.
            get { return UnitClassFactory.Version == 1f ? 1f : 0f; }
        }

        public ImageList Images
        {
            get { return images; }
        }

        public MetadataPolicy Policy
        {
            // The metadata policy belongs to the image list; the frame only passes it through.
            get { return images.Policy; }
        }

        public Collection<ToolboxImageFileProxy> Selection
        {
            get { return images.Selection; }
            // Assigning only asks the browser pane to change its selection; this setter itself
            // does not write images.Selection.
            set
            {
                browserPane.selectionChangingFromCode(value);
            }
        }

        public void systemEvent()
        {
            // This will commit any pending editing operation
            browserPane.losingFocusForSystemEvent();
            dataPane.losingFocusForSystemEvent();
        }

        public void browserSelectionChange(Collection<ToolboxImageFileProxy> newSelection)
        {
            // Images without a preview get one before the data pane sees the new selection.
            foreach (ToolboxImageFileProxy imageFile in newSelection)
            {
                if (imageFile.Preview == null)
                {
                    imageFile.refreshPreview();
                }
            }
            // The data pane is told about the change with both the old and new selection before
            // the list is updated, and again afterwards. The enumeration blocker covers the
            // assignment and the second notification.
            dataPane.selectionChanging(images.Selection, newSelection);
            images.startEnumerationBlocker();
            images.Selection = newSelection;
            dataPane.selectionChanged(newSelection);
            images.endEnumerationBlocker();

            // The title tracks the selection size: for example, one image shows its short name,
            // none shows "(no images)", and three show "(3 images)".
            if (Selection.Count == 1)
            {
                // Single file selection
                setTitle(Selection[0].ShortName);
            }
            else if (Selection.Count == 0)
            {
                setTitle("(no images)");
            }
            else
            {
                // Multiple files selected
                setTitle("(" + Selection.Count + " images)");
            }
        }
    }
}
