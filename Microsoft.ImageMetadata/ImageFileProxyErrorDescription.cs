/*
 * Carries an error message, which defaults to a generic file-handling text, and a fatal flag that
 * starts false; ToString returns the message.
 */
using System.IO;
#region ErrorAndWarningHandling

namespace Microsoft.ImageMetadata {
	public class ImageFileProxyErrorDescription {
		private bool fatal = false;
		private string message = "File handling error";
		public ImageFileProxyErrorDescription() {
		}
		public ImageFileProxyErrorDescription(string error) {
			Message = error;
		}
		public override string ToString() {
			return message;
		}
		public bool Fatal {
			get {
				return fatal;
			} set {
				fatal = value;
			}
		}
		public string Message {
			get {
				return message;
			} set {
				message = value;
			}
		}
	}
}
#endregion
