/*
 * Keeps the working list of image proxies and everything derived from it: supported extensions
 * read from the installed codecs, the metadata policy, overlay icons and a list of failed files.
 * attachImageFile filters a file name, builds a proxy and queues it in three background tasks
 * (thumbnail, metadata, file info), each registered with the shared DispatchTaskManager in a
 * different band. Proxy errors are normally shown one by one. While the enumeration blocker is
 * set, they are buffered and flushed as one grouped message. A four-second timer re-queues every
 * image for a file info check while the window is active.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

using ExtractMetadata;
using Microsoft.ImageMetadata;

namespace Microsoft.PhotoToolboxFoundation
{
    public class ImageList
    {
        /// <summary>
        /// Indexes into both icons and overlayStatus; NUM_OVERLAYS sizes those arrays and must grow
        /// with any new index.
        /// </summary>
        public const int ICONOVERLAY_DIRTY = 0;
        public const int ICONOVERLAY_READONLY = 1;
        public const int ICONOVERLAY_GPS = 2;
        const int NUM_OVERLAYS = 3;

        /// <summary>
        /// Parallel lists: fileTypes[i] is the image type for fileExtensions[i]. buildImageTypeList
        /// appends to both together, and attachImageFile reads fileTypes at the index of the
        /// matched extension.
        /// </summary>
        protected ObservableCollection<string> fileExtensions = new ObservableCollection<string>();
        protected ObservableCollection<ToolboxImageType> fileTypes = new ObservableCollection<ToolboxImageType>();

        /// <summary>
        /// While true, proxy errors go to inEnumerationList instead of a message box; it is set and
        /// cleared by the enumeration blocker methods.
        /// </summary>
        protected bool inEnumeration;
        protected bool backgroundLoading;

        protected ObservableCollection<BadFileDescriptor> badFiles = new ObservableCollection<BadFileDescriptor>();
        protected Collection<BadFileDescriptor> inEnumerationList = new Collection<BadFileDescriptor>();
        protected ObservableCollection<ToolboxImageFileProxy> images = new ObservableCollection<ToolboxImageFileProxy>();
        protected Collection<ToolboxImageFileProxy> selection = new Collection<ToolboxImageFileProxy>();
        protected DispatchImageTask fileInfoTask = new DispatchImageTask();
        protected DispatchImageTask thumbnailTask = new DispatchImageTask();
        protected DispatchImageTask metadataTask = new DispatchImageTask();
        private DispatchTaskManager taskMaster;
        /// <summary>
        /// One on/off switch per overlay, changed through DirtyOverlay, ReadOnly and Gps and read
        /// by overlay(int, bool).
        /// </summary>
        bool[] overlayStatus = new bool[NUM_OVERLAYS];
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Gates the timer's file info refresh; set only through WindowActive.
        /// </summary>
        private bool frameApplicationActive;
        protected MetadataPolicy policy;
        BitmapSource[] icons = new BitmapSource[NUM_OVERLAYS];
        BitmapSource nullIcon;

        /// <summary>
        /// Shared descriptions reused for every failing file, so the same instance appears in many
        /// BadFileDescriptor records.
        /// </summary>
        public static FileAlreadyExists fileAlreadyExists = new FileAlreadyExists("file already exists");
        public static FileFormatDoesNotSupportMetadata noMetadataInFileType = new FileFormatDoesNotSupportMetadata("file format does not support metadata");
        public static BadFileExtension badFileExtension = new BadFileExtension("The file extension is not supported as an image file format. Perhaps a codec should be installed.");
        public static IllegalFilename illegalFilename = new IllegalFilename("The file name is not valid");
        public static FileStatusChanged fileNowReadOnly = new FileStatusChanged("No writable file with that name can be found; it can not be saved");

        /// <summary>
        /// Extensions that may have a codec but are still refused by attachImageFile, recorded with
        /// noMetadataInFileType.
        /// </summary>
        private static string[] noMetadataFileTypes = new string[] 
		{".gif",
         ".png",
         ".bmp",
		};

        // I am looking in this assembly for a resource file.

        private IPhotoToolboxController controller;

        /// <summary>
        /// Loads the metadata policy from the embedded resource. On failure it shows a message and
        /// rethrows, so the constructor fails too.
        /// </summary>
        private void loadPolicy()
        {
            // The policy is a resource of this assembly, whichever method the JIT inlines.
            Assembly assembly = typeof(ImageList).Assembly;
            Stream myStream = assembly.GetManifestResourceStream("Microsoft.PhotoToolboxFoundation.ToolboxPolicy.xml");

            MetadataPolicyManager mpm = new MetadataPolicyManager();
            try
            {
                policy = mpm.loadPolicy(myStream);
            }
            catch (Exception e)
            {
                MessageBox.Show("Can not load system policy");
                throw e;
            }
        }

        /// <summary>
        /// Decodes an embedded GIF. The name is prefixed with the resource folder path and suffixed
        /// with ".gif", so loadImage("null") reads the GIF.null.gif resource of this assembly.
        /// </summary>
        public static BitmapSource loadImage(string imageName)
        {
            // The GIF resources are read from this assembly, whoever calls loadImage.
            Assembly asm = typeof(ImageList).Assembly;
            string resourceStreamName = "Microsoft.PhotoToolboxFoundation.GIF." + imageName + ".gif";
            Stream stream = asm.GetManifestResourceStream(resourceStreamName);
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            return bitmap;
        }

        /// <summary>
        /// Order matters here. The policy is loaded first because attachImageFile and Gps read it.
        /// Handlers are attached before the tasks are registered, so no item is processed without
        /// them. Registering does not start processing; that waits for the manager's
        /// launchBackgroundWorker.
        /// </summary>
        public ImageList(DispatchTaskManager dtm, IPhotoToolboxController co)
        {
            loadPolicy();
            nullIcon = loadImage("null");
            icons[ICONOVERLAY_DIRTY] = loadImage("thumbnailRatings_yellow");
            icons[ICONOVERLAY_READONLY] = loadImage("status_serious_alert");
            icons[ICONOVERLAY_GPS] = loadImage("globe_32x32");

            taskMaster = dtm;
            controller = co;

            thumbnailTask.DispatchTaskRaised += new DispatchImageTask.DispatchTaskRaisedDelegate(thumbnailTask_DispatchTaskRaised);
            thumbnailTask.DispatchJobComplete += new DispatchTask.DispatchJobCompleteDelegate(thumbnailTask_DispatchJobComplete);

            metadataTask.DispatchTaskRaised += new DispatchImageTask.DispatchTaskRaisedDelegate(metadataTask_DispatchTaskRaised);
            metadataTask.DispatchJobComplete += new DispatchTask.DispatchJobCompleteDelegate(metadataTask_DispatchJobComplete);

            fileInfoTask.DispatchTaskRaised += new DispatchImageTask.DispatchTaskRaisedDelegate(fileInfoTask_DispatchTaskRaised);
            fileInfoTask.DispatchJobComplete += new DispatchTask.DispatchJobCompleteDelegate(fileInfoTask_DispatchJobComplete);

            thumbnailTask.Name = "Thumbnails";
            metadataTask.Name = "Metadata";
            fileInfoTask.Name = "File Info";
            fileInfoTask.VisibleToTheUser = false;

            // Add the tasks for background processing.
            taskMaster.addTask(thumbnailTask, DispatchTaskPriority.VeryHigh);
            taskMaster.addTask(metadataTask, DispatchTaskPriority.High);
            taskMaster.addTask(fileInfoTask, DispatchTaskPriority.Low);

            // setup a periodic file check
            dispatcherTimer = new DispatcherTimer();
            // Every four seconds the tick may re-queue the whole list for a file info check,
            // subject to the conditions in dispatcherTimer_Tick.
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0,0,4);
            dispatcherTimer.Start();
        }

        public void shutdown()
        {
        }

        /// <summary>
        /// Reads EnumerateCodecs as a flat array of pairs whose odd entries hold comma-separated
        /// extensions. Each extension is lowercased and mapped to JPEG for the jpg family, TIFF for
        /// the tif family and RAW for anything else. Example: ".JPG,.JPEG" adds ".jpg" and ".jpeg",
        /// both JPEG. Any exception, including a result that is not a string array, returns false
        /// with the lists possibly half filled. Each call appends, so a second call duplicates
        /// entries.
        /// </summary>
        public bool buildImageTypeList()
        {
            CImageContainerClass container = new CImageContainerClass();
            try
            {
                string[] codecs = container.EnumerateCodecs() as string[];
                for (int index = 0; index < codecs.Length; index += 2)
                {
                    // A pair with an empty extension list adds nothing.
                    if (codecs[index + 1].Length > 0)
                    {
                        char[] parms = { ',' };
                        string[] extens = codecs[index + 1].Split(parms);
                        foreach (string s in extens)
                        {
                            string lowcase = s.ToLower();
                            fileExtensions.Add(lowcase);
                            if ((lowcase.CompareTo(".jpg") == 0) ||
                                (lowcase.CompareTo(".jpeg") == 0) ||
                                (lowcase.CompareTo(".jpe") == 0) ||
                                (lowcase.CompareTo(".jfif") == 0))
                            {
                                fileTypes.Add(ToolboxImageType.JPEG);
                            }
                            else if ((lowcase.CompareTo(".tif") == 0) ||
                                (lowcase.CompareTo(".tff") == 0) ||
                                (lowcase.CompareTo(".tiff") == 0))
                            {
                                fileTypes.Add(ToolboxImageType.TIFF);
                            }
                            else
                            {
                                fileTypes.Add(ToolboxImageType.RAW);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the icon regardless of the overlay switch.
        /// </summary>
        public BitmapSource overlay(int overlayIndex)
        {
            return icons[overlayIndex];
        }

        /// <summary>
        /// Gives the icon only when the overlay is switched on and the image has the property;
        /// otherwise it returns the blank nullIcon. For example, with DirtyOverlay off, even a
        /// dirty image gets nullIcon.
        /// </summary>
        internal BitmapSource overlay( int overlayIndex, bool imagePropertyTrue )
        {
            if ( overlayStatus[overlayIndex] && imagePropertyTrue )
            {
                return icons[overlayIndex];
            }
            else
            {
                return nullIcon;
            }
        }

        public bool ReadOnly
        {
            get 
            { 
                return overlayStatus[ICONOVERLAY_READONLY]; 
            }
            // Only images whose ReadOnly is true are notified, since only their overlay changes.
            set
            {
                // If we are really changing the value.
                if (value != overlayStatus[ICONOVERLAY_READONLY])
                {
                    overlayStatus[ICONOVERLAY_READONLY] = value;
                    foreach (ToolboxImageFileProxy img in images)
                    {
                        // Notify the UI that one or more of them have changed overlays.    
                        if (img.ReadOnly)
                        {
                            img.onPropertyChanged("ReadOnlyOverlay");
                        }
                    }
                }
            }
        }

        public bool Gps
        {
            get 
            { 
                return overlayStatus[ICONOVERLAY_GPS]; 
            }
            // Looks up the LatLong tag index in the policy; only images holding a value at that
            // index are notified.
            set
            {
                // If we are really changing the value.
                if (value != overlayStatus[ICONOVERLAY_GPS])
                {
                    int idxLatLong = policy.getTagIndex("LatLong");
                    overlayStatus[ICONOVERLAY_GPS] = value;
                    foreach (ToolboxImageFileProxy img in images)
                    {
                        // Notify the UI that one or more of them have changed overlays.    
                        if (img.Data[idxLatLong] != null)
                        {
                            img.onPropertyChanged("GpsDataOverlay");
                        }
                    }
                }
            }
        }

        public bool DirtyOverlay
        {
            get 
            { 
                return overlayStatus[ICONOVERLAY_DIRTY]; 
            }
            // Only images whose data is dirty are notified.
            set
            {
                // If we are really changing the value.
                if (value != overlayStatus[ICONOVERLAY_DIRTY])
                {
                    overlayStatus[ICONOVERLAY_DIRTY] = value;
                    foreach (ToolboxImageFileProxy img in images)
                    {
                        // Notify the UI that one or more of them have changed overlays.    
                        if (img.Data.Dirty())
                        {
                            img.onPropertyChanged("DirtyOverlay");
                        }
                    }
                }
            }
        }

        public bool WindowActive
        {
            get 
            { 
                return frameApplicationActive; 
            }
            set
            {
                frameApplicationActive = value;
            }
        }

        public ObservableCollection<ToolboxImageFileProxy> Collection
        {
            get { return images;  }
        }

        public MetadataPolicy Policy
        {
            get { return policy; }
        }

        public ObservableCollection<BadFileDescriptor> BadFiles
        {
            get { return badFiles; }
        }

        /// <summary>
        /// The setter replaces the reference; ImageList does not copy it.
        /// </summary>
        public Collection<ToolboxImageFileProxy> Selection
        {
            get { return selection; }
            set { selection = value; }
        }

        /// <summary>
        /// Returns the extension strings, not the fileTypes list.
        /// </summary>
        public ObservableCollection<String> FileTypes
        {
            get { return fileExtensions; }
        }


        public int Dirty
        {
            get { return dirty(images); }
        }

        /// <summary>
        /// A fatal description removes the files from the list. For fatal and non-fatal alike, each
        /// file is purged from every task queue, added to badFiles and named in one message box.
        /// Example with seven files a–g: "msg:\na, b, c, d, e, and others. (...)"; with three
        /// files: "msg:\na, b, c".
        /// </summary>
        public void addBadFiles(Collection<ToolboxImageFileProxy> naughty, ImageFileProxyErrorDescription ifpeDesc)
        {
            if (ifpeDesc.Fatal)
            {
                foreach (ToolboxImageFileProxy img in naughty)
                {
                    if (images.Contains(img))
                    {
                        images.Remove(img);
                    }
                }
            }
            {
                // This block runs unconditionally, not as an else branch.
                string str = ifpeDesc.Message + ":\n";
                for (int i = 0; i < naughty.Count; i++)
                {
                    taskMaster.removeItem(naughty[i]);

                    // Only the first five names are listed; "and others" follows only when there
                    // are more than five.
                    if (i < 5)
                    {
                        str += naughty[i].ShortName;
                        if (i < naughty.Count - 1)
                        {
                            str += ", ";
                        }
                    }
                    badFiles.Add(new BadFileDescriptor(naughty[i], ifpeDesc));
                }
                if (naughty.Count > 5)
                {
                    str += "and others. (See the Details panel for the complete list.)";
                }
                controller.messageBox(str, "Pro Photo Tools Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// The new read-only value is not used; raising ReadOnlyOverlay lets listeners re-read the
        /// overlay.
        /// </summary>
        private void image_ImageFileProxyAttributesChanged(BareImageFileProxy image, bool newROvalue)
        {
            if (image is ToolboxImageFileProxy)
            {
                ((ToolboxImageFileProxy)image).onPropertyChanged("ReadOnlyOverlay");
            }
        }

        /// <summary>
        /// Outside enumeration, a fatal error removes the image from the list. In every case each
        /// task drops the image, it is recorded in badFiles, and a message box shows its short name
        /// with the error message as the caption.
        /// </summary>
        public void image_ImageFileProxyError(BareImageFileProxy image, ImageFileProxyErrorDescription desc)
        {
            if ( inEnumeration )
            {
                inEnumerationList.Add(new BadFileDescriptor(image, desc));
                return;
            }
            if ( ( desc.Fatal ) && ( image is ToolboxImageFileProxy ) && images.Contains((ToolboxImageFileProxy) image) )
            {
                images.Remove((ToolboxImageFileProxy) image);
            }
            taskMaster.removeItem((ToolboxImageFileProxy) image);
            badFiles.Add(new BadFileDescriptor(image, desc));
            controller.messageBox(image.ShortName, desc.Message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Sends every buffered file to addBadFiles in one call, under the description of the first
        /// buffered entry, then empties the buffer.
        /// </summary>
        protected void cleanUpTempBadList()
        {
            if (inEnumerationList.Count > 0)
            {
                Collection<ToolboxImageFileProxy> naughty = new Collection<ToolboxImageFileProxy>();
                foreach (BadFileDescriptor bfd in inEnumerationList)
                {
                    naughty.Add((ToolboxImageFileProxy)bfd.File);
                }
                addBadFiles(naughty, inEnumerationList[0].Desc);
                inEnumerationList.Clear();
            }
        }

        private void removeFromBadList( ImageFileProxy img )
        {
            // Matches are gathered first and removed afterwards, because removing from badFiles
            // inside its foreach would throw.
            Collection<BadFileDescriptor> removees = new Collection<BadFileDescriptor>();
            foreach ( BadFileDescriptor bfd in badFiles )
            {
                if ( img.Equals(bfd.File) )
                {
                    removees.Add(bfd);
                }
            }
            foreach( BadFileDescriptor bfd in removees )
            {
                badFiles.Remove(bfd);
            }
        }

        private void fileInfoTask_DispatchTaskRaised(ToolboxImageFileProxy img)
        {
            img.verifyAttributes();
        }

        /// <summary>
        /// Loads metadata once per image. Load failures are swallowed so the queue moves on to the
        /// next image.
        /// </summary>
        private void metadataTask_DispatchTaskRaised(ToolboxImageFileProxy img)
        {
            if ( ! img.Loaded )
            {
                try
                {
                    img.Data.load();
                }
                catch (Exception)
                {
                }
            }
        }

        private void thumbnailTask_DispatchTaskRaised(ToolboxImageFileProxy img)
        {
            // A thumbnail is built only when none exists yet.
            if (img.RealPreview == null)
            {
                img.refreshPreview();
            }
        }

        /// <summary>
        /// Resets Total once this queue drains; the metadata and thumbnail handlers follow the same
        /// pattern.
        /// </summary>
        private bool fileInfoTask_DispatchJobComplete()
        {
            fileInfoTask.Total = 0;
            return false;
        }

        /// <summary>
        /// Refreshes only when the previous file info batch is fully processed and the window is
        /// active; for example, with 50 checks still pending, the tick does nothing.
        /// </summary>
        private void dispatcherTimer_Tick(Object sender, EventArgs e)
        {
            if (fileInfoTask.Count == 0 && frameApplicationActive)
            {
                fileInfoTask.addImagesToList( images );
            }
        }

        private bool metadataTask_DispatchJobComplete()
        {
            metadataTask.Total = 0;
            return false;
        }

        public bool thumbnailTask_DispatchJobComplete()
        {
            thumbnailTask.Total = 0;
            return false;
        }

        public void startEnumerationBlocker()
        {
            inEnumeration = true;
        }

        /// <summary>
        /// Must follow startEnumerationBlocker. The flag is cleared first, so the flush reports
        /// through addBadFiles rather than being buffered again.
        /// </summary>
        public void endEnumerationBlocker()
        {
            inEnumeration = false;
            cleanUpTempBadList();
        }

        /// <summary>
        /// Copies removees first because the caller may pass images itself. Each image also leaves
        /// badFiles and every task queue. The lock pairs with the one in attachImageFile.
        /// </summary>
        public void remove(Collection<ToolboxImageFileProxy> removees)
        {
            lock (images)
            {
                Collection<ToolboxImageFileProxy> them = new Collection<ToolboxImageFileProxy>();

                foreach (ToolboxImageFileProxy img in removees)
                {
                    them.Add(img);
                }
                foreach (ToolboxImageFileProxy img in them)
                {
                    images.Remove(img);
                    removeFromBadList(img);
                    taskMaster.removeItem(img);
                }
            }
        }

        /// <summary>
        /// An image counts only if its data is dirty and it is not read-only; for example, four
        /// dirty images with one read-only give 3.
        /// </summary>
        public int dirty(Collection<ToolboxImageFileProxy> dirties)
        {
            int numberDirty = 0;
            foreach (ToolboxImageFileProxy img in dirties)
            {
                if (img.Data.Dirty() && !img.ReadOnly)
                {
                    ++numberDirty;
                }
            }
            return numberDirty;
        }

        /// <summary>
        /// Queues the image in all three tasks and sets its back-reference before adding it to the
        /// observable list; the method is virtual so subclasses can change how images are added.
        /// </summary>
        protected virtual void addImageToCollection(ToolboxImageFileProxy img)
        {
            fileInfoTask.addItemToList(img);
            thumbnailTask.addItemToList(img);
            metadataTask.addItemToList(img);
            img.ImageListController = this;
            images.Add(img);
        } 

        /// <summary>
        /// Result contract: both fields are null for skipped system files, and File is set with
        /// Desc null for a newly added image; Desc is set in every other case. Refused files also
        /// go into badFiles, except duplicates, which only get fileAlreadyExists.
        /// buildImageTypeList must have run first, or every name counts as an unknown extension.
        /// </summary>
        public BadFileDescriptor attachImageFile(string filename)
        {
            BadFileDescriptor rval = new BadFileDescriptor();
            bool dupe = false;
            string lowcase = filename.ToLower();
            int nameLength = filename.Length;

            // Filter-out a few known files types that we do not support.
            if (nameLength >= 9)
            {
                if ("thumbs.db".Equals(lowcase.Substring(nameLength - 9)))
                {
                    return rval;
                }
            }
            if (nameLength >= 11)
            {
                if ("desktop.ini".Equals(lowcase.Substring(nameLength - 11)))
                {
                    return rval;
                }
            }

            // Declared outside the loop so that ix == fileExtensions.Count afterwards means no
            // extension matched.
            int ix = 0;
            for (; ix < fileExtensions.Count; ix++)
            {
                // The name must be longer than the extension, so a name that is only ".jpg" does
                // not match. For example, "IMG_1.JPG" lowercased ends with ".jpg".
                if ((nameLength > fileExtensions[ix].Length) &&
                    (lowcase.Substring(nameLength - fileExtensions[ix].Length).CompareTo(fileExtensions[ix]) == 0))
                {
                    try
                    {
                        rval.File = new ToolboxImageFileProxy(filename, policy);
                        ((ToolboxImageFileProxy)rval.File).ImgType = fileTypes[ix];
                        // check for certain filetypes that we can't attach metadata to anyway
                        for ( int mdx = 0; mdx < noMetadataFileTypes.Length; ++mdx )
                        {
                            // gif, png and bmp names are refused after the proxy is built; the
                            // record keeps the proxy, and the image is never queued.
                            if ( ( nameLength > noMetadataFileTypes[mdx].Length ) &&
                                (lowcase.Substring(nameLength - noMetadataFileTypes[mdx].Length).CompareTo(noMetadataFileTypes[mdx]) == 0))
                            {
                                rval.Desc = noMetadataInFileType;
                                badFiles.Add(rval);
                                return rval;
                            }
                            
                        }
                    }
                    catch (Exception)    // better be a file not found or illegal file name or...
                    {
                        rval.Desc = illegalFilename;
                        rval.File = null; // don't hold a dangling reference
                        badFiles.Add(rval);
                        return rval;
                    }
                    ((ToolboxImageFileProxy)rval.File).Data.UseErrorCodes = true;
                  
                    // Duplicates are found by comparing each image's Name, lowercased, with the
                    // lowercased file name, so a difference only in case does not create a second
                    // entry.
                    lock (images)
                    {
                        foreach (ToolboxImageFileProxy img in images)
                        {
                            if (img.Name.ToLower().CompareTo(lowcase) == 0)
                            {
                                dupe = true;
                                break;
                            }
                        }
                        if (!dupe)
                        {
                            // Handlers are attached before the add so that errors raised while
                            // queuing reach image_ImageFileProxyError. The blocker buffers those
                            // errors, and endEnumerationBlocker then reports them together.
                            // Exceptions from the add itself are swallowed.
                            rval.File.ImageFileProxyError += new BareImageFileProxy.ImageFileProxyErrorDelegate(image_ImageFileProxyError);
                            rval.File.ImageFileProxyAttributesChanged += new BareImageFileProxy.ImageFileProxyAttributesChangedDelegate(image_ImageFileProxyAttributesChanged);
                            try
                            {
                                startEnumerationBlocker();
                                addImageToCollection((ToolboxImageFileProxy)rval.File);
                            }
                            catch (Exception)
                            {
                            }
                            endEnumerationBlocker();
                        }
                    }
                    // The first matching extension decides; later entries are not tried.
                    break;
                }
            }
            // Duplicates keep their proxy in File but are not put in badFiles.
            if (dupe)
            {
                rval.Desc = fileAlreadyExists;
            }
            else if (ix == fileExtensions.Count)
            {
                // No extension matched, so a bare proxy is built only to let badFiles show the
                // file.
                rval.Desc = badFileExtension;
                try
                {
                    rval.File = new BareImageFileProxy(filename);
                }
                catch(Exception)
                {
                    rval.Desc = illegalFilename;
                    rval.File = null; // don't hold a dangling reference
                }
                badFiles.Add(rval);
            }
            return rval;
        }
    }
}
