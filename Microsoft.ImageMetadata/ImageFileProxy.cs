using System;
using System.IO;

namespace Microsoft.ImageMetadata
{
	/// <summary>
	/// Wraps a file path and raises events for errors and read-only changes; event ids are the
	/// constants below.
	/// </summary>
	public class BareImageFileProxy
	{
		#region WindowMessages
		public const int METADATA_VALUE = 0;
		public const int IMAGE_ERROR = 1;
		public const int METADATA_LOADED = 2;
		public const int VALIDITY_CHANGE = 3;
		public const int ATTRIBUTES_CHANGE = 4;
		#endregion
		public delegate void ImageFileProxyErrorDelegate(BareImageFileProxy image, ImageFileProxyErrorDescription desc);
		public delegate void ImageFileProxyAttributesChangedDelegate(BareImageFileProxy image, bool newROvalue);

		protected FileInfo fileInfo;

		#region messages
		public event ImageFileProxyErrorDelegate ImageFileProxyError;
		public event ImageFileProxyAttributesChangedDelegate ImageFileProxyAttributesChanged;
		/// <summary>
		/// Only error and attribute events are handled here; other ids are ignored, and derived
		/// classes handle the metadata ids.
		/// </summary>
		protected virtual void raiseEvent(int idx, Object value) {
			switch (idx) {
				case BareImageFileProxy.IMAGE_ERROR:
					if (ImageFileProxyError != null) {
						// The value must be an error description and, for attribute changes, a
						// bool; other types make the cast throw.
						ImageFileProxyError(this, (ImageFileProxyErrorDescription)value);
					}
					break;
				case BareImageFileProxy.ATTRIBUTES_CHANGE:
					if (ImageFileProxyAttributesChanged != null) {
						ImageFileProxyAttributesChanged(this, (bool)value);
					}
					break;
				default:
					return;
			}
		}
		internal void internalRaiseEvent(int idx, Object value) {
			raiseEvent(idx, value);
		}
		#endregion

		protected void init(string filename) {
			fileInfo = new FileInfo(filename);
		}
		public BareImageFileProxy() {

		}
		public BareImageFileProxy(string filename) {
			init(filename);
		}

		public string Name {
			get {
				return fileInfo.FullName;
			}
		}
		/// <summary>
		/// Handly to query the short name 
		/// </summary>
		/// <returns>the file name without directory</returns>
		public string ShortName {
			get {
				return fileInfo.Name;
			}
		}
		/// <summary>
		/// Handly to query the extension
		/// </summary>
		/// <returns>the file extension</returns>
		public string Extension {
			get {
				return fileInfo.Extension;
			}
		}
		/// <summary>
		/// Handy to query if the file is ReadOnly
		/// </summary>
		public bool ReadOnly {
			get {
				return fileInfo.IsReadOnly;
			}
		}

		/// <summary>
		/// Call this function to update the attributes
		/// This is also the kickoff point for the AttributeChange event
		/// This function is used when someone like E3Metarules wants to know
		/// if the attributes have changed.
		/// </summary>
		public void verifyAttributes() {
			// The cached read-only flag is read before Refresh so a change since the last check
			// can be detected.
			bool oldRO = fileInfo.IsReadOnly;
			fileInfo.Refresh();
			bool newRO = fileInfo.IsReadOnly;
			// The event fires only on a real change, so repeated calls with no change stay silent.
			if (newRO != oldRO) {
				raiseEvent(ATTRIBUTES_CHANGE, newRO);
			}
		}
	}

	public class ImageFileProxy :BareImageFileProxy
	{
		public delegate void MetadataValueChangedDelegate(ImageFileProxy image, int idx);
		public delegate void MetadataLoadedDelegate(ImageFileProxy image);

		private Metadata data;
		private MetadataPolicy policy;

		#region messages
		public event MetadataValueChangedDelegate MetadataValueChanged;
		public event MetadataLoadedDelegate MetadataLoaded;
		/// <summary>
		/// Metadata events are handled here and all other ids go to the base class.
		/// </summary>
		protected override void raiseEvent(int idx, Object value) {
			switch (idx) {
				case ImageFileProxy.METADATA_VALUE :
					if (MetadataValueChanged != null) {
						MetadataValueChanged(this, (int)value);
					}
					break;
				case ImageFileProxy.METADATA_LOADED:
					if (MetadataLoaded != null) {
						MetadataLoaded(this);
					}
					break;
				default:
					base.raiseEvent(idx, value);
					break;
			}
		}
		public void raiseLoadedEvent() {
			raiseEvent(ImageFileProxy.METADATA_LOADED, null);
		}
		#endregion


		private void init(string fn, MetadataPolicy pol) {
			init(fn);
			// A missing file throws right away, before any metadata is made.
			if (!fileInfo.Exists) {
				throw new InvalidFileMetaDataException();
			}
			// A null policy falls back to the default policy.
			policy = pol == null ? MetadataPolicyManager.DefaultPolicy : pol;
		}
		public ImageFileProxy() {
			// No file yet; the default policy, as for a null policy.
			policy = MetadataPolicyManager.DefaultPolicy;
		}
		public ImageFileProxy(string f) {
			init(f, null);
		}
		public ImageFileProxy(string f, MetadataPolicy p) {
			init(f, p);
		}

		#region attributegetUpdateMethods

		/// <summary>
		/// Use this to set/check if the image is valid
		/// </summary>
		/// <returns>true if image is valid; false if invalid.  May also return true if the image is unverified.</returns>
		public bool Valid {
			get {
				// With no metadata block yet the image counts as invalid, and setting Valid does
				// nothing.
				if (data == null) {
					return false;
				}
				return data.Valid;
			} set {
				if (data != null) {
					data.Valid = value;
				}
			}
		}

		/// <summary>
		/// Gets the metadata block of the image, creating it on first use
		/// </summary>
		/// <returns>the metadata block of the image</returns>
		public Metadata Data {
			get {
				if (data == null) {
					// Created lazily on first access, so Loaded and Valid stay false until Data is
					// read.
					data = new Metadata(policy, this);
					DebugEx.Assert(data != null, "Can not create metadata block!");
				}
				return data;
			}
		}

		public bool Loaded {
			get {
				if (data == null) {
					return false;
				}
				return data.Loaded;
			}
		}

		#endregion
		/// <summary>
		/// Call to do commit
		/// </summary>
		public void commit() {
			// Saves only when a metadata block exists and has unsaved changes.
			if (data != null && data.Dirty()) {
				data.commit(this.fileInfo.FullName);
			}
		}
	}
}
