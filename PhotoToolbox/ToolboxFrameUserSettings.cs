/*
 * Holds PhotoToolboxFrame's user settings as public read-write properties, each with a default in
 * its field initializer. The three overlay flags start true, LastDirectory starts at the user's
 * Pictures folder, and CurrentDataPane starts empty.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox
{
	/// <summary>
	/// A class to store the user settings for PhotoToolboxFrame.
	/// </summary>
	[Serializable]
	public class ToolboxFrameUserSettings : UserSettings
	{
		/// <summary>
		/// No initializer sets this field, so Version starts at 0.
		/// </summary>
		private float version;
		public float Version
		{
			get { return version; }
			set { version = value; }
		}

		//Overlay Settings
		private bool readOnlyOverlay = true;
		public bool ReadOnlyOverlay
		{
			get { return readOnlyOverlay; }
			set { readOnlyOverlay = value; }
		}
		private bool gpsOverlay = true;
		public bool GpsOverlay
		{
			get { return gpsOverlay; }
			set { gpsOverlay = value; }
		}

		private bool dirtyOverlay = true;
		public bool DirtyOverlay
		{
			get { return dirtyOverlay; }
			set { dirtyOverlay = value; }
		}

		/// <summary>
		/// Last directory used by opendialog
		/// </summary>
		private string lastDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
		public string LastDirectory
		{
			get { return lastDirectory; }
			set { lastDirectory = value; }
		}

		/// <summary>
		/// Starts as String.Empty rather than null.
		/// </summary>
		private string currentDataPane = String.Empty;
		public string CurrentDataPane
		{
			get { return currentDataPane; }
			set { currentDataPane = value; }
		}
	}
}
