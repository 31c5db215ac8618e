/*
 * Supplies a UserControl base class for data panes. The pane serves as its own visual and carries
 * naming, image and controller properties set from outside. It also offers empty virtual hooks for
 * selection, template and metadata events, which subclasses override. Load and policy-change
 * notifications are handed to MetadataAutoUxFixup, and the policy change also passes the pane's
 * fixups collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.ImageMetadata;


namespace Microsoft.PhotoToolboxFoundation
{
    public class DataPane : UserControl, IDataPane, IPane
    {
        protected BitmapImage visualImage;
        protected string[] visualHierarchyName;
        protected string visualName;
        protected IPhotoToolboxDataController controller;

        protected UnitClassFactory ucf;

        /// <summary>
        /// Created once and returned by FixUps without copying, so entries that callers add are the
        /// ones policyChanged hands on.
        /// </summary>
        protected Collection<MetadataAutoUxFixup> fixups = new Collection<MetadataAutoUxFixup>();

        public UnitClassFactory ClassFactory
        {
            set { ucf = value; }
        }

        public virtual void loaded()
        {
            MetadataAutoUxFixup.finalLoad( this );
        }

        public virtual void policyChanged()
        {
            MetadataAutoUxFixup.policyChanged(fixups);
        }

        public FrameworkElement VisualControl
        {
            get { return this; }
        }

        /// <summary>
        /// An explicitly set name wins. A null or empty name falls back to the last element of the
        /// hierarchy, and with neither the result is null. Example: hierarchy { "Metadata",
        /// "Camera" } with no name set gives "Camera".
        /// </summary>
        public string VisualName
        {
            get
            {
                if (!string.IsNullOrEmpty(visualName))
                {
                    return visualName;
                }
                else
                    if (visualHierarchyName != null)
                    {
                        return visualHierarchyName[visualHierarchyName.Length - 1];
                    }
                return null;
            }
            set { visualName = value; }
        }

        public IPhotoToolboxDataController ToolboxController
        {
            get { return controller; }
            set { controller = value; }
        }

        public string[] VisualNameHierarchy
        {
            get { return visualHierarchyName; }
            set { visualHierarchyName = value; }
        }

        public BitmapImage VisualImage
        {
            get { return visualImage; }
            set { visualImage = value; }
        }

        public System.Collections.ObjectModel.Collection<MetadataAutoUxFixup> FixUps
        {
            get { return fixups; }
        }

        public virtual void selectionChanged(Collection<ToolboxImageFileProxy> selection, bool realChange)
        {
        }

        public virtual void selectionChanging(Collection<ToolboxImageFileProxy> selection, bool realChange)
        {
        }

        public virtual void createTemplate(Dictionary<string, Object> values, Collection<ToolboxImageFileProxy> selection, bool currentVisible)
        {
        }

        /// <summary>
        /// The default reports false for every image and index; subclasses supply their own result.
        /// </summary>
        public virtual bool metadataUpdate(ToolboxImageFileProxy image, int idx )
        {
            return false;
        }
    }
}
