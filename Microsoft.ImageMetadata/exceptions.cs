/*
 * Defines the library's exceptions under one abstract base, plus a helper that wraps other
 * exceptions in InvalidMetadataNativeException with a reason text chosen by index. Severe runtime
 * exceptions and already wrapped native exceptions are rethrown unchanged. COM exceptions have
 * their error code added to the message.
 */
using System;
using System.Xml;

namespace Microsoft.ImageMetadata
{
	#region GenericToConcrete

	internal class MetadataExceptionHandler
	{
		internal const int NoError = 0;
		internal const int Load = 1;
		internal const int Save = 2;
		internal const int Parse = 3;
		/// <summary>
		/// Indexed by the constants above, so a reason outside 0 to 3 throws
		/// IndexOutOfRangeException while the message is being built.
		/// </summary>
		static string[] reasons = { "No error", "Metadata load ", "Save error", "Parse error"    };

		/// <summary>
		/// Used to throw exceptions in a form that is consumable by VB and other COM-based clients.
		/// </summary>
		/// <param name="ex">The inner exception.</param>
		/// <param name="reason">The function returning the error.</param>
		internal static void throwException(Exception ex, int reason)
		{
			if (ex is StackOverflowException || ex is AccessViolationException || ex is DivideByZeroException || ex is ObjectDisposedException || ex is OutOfMemoryException)//never touch it, rethrow immediately!
			{
				throw ex;
			}
			if (ex is System.Runtime.InteropServices.COMException)
			{
				// The COM ErrorCode goes into the message, and the original exception is kept as
				// the inner exception.
				throw new InvalidMetadataNativeException((reasons[reason]) + "COM exception: " + ((System.Runtime.InteropServices.COMException)ex).ErrorCode.ToString() + "calling IImageMetadata::GetMetadata", ex);
			}
			// Already wrapped exceptions pass through, so calling this again on its own output
			// adds no further layer of wrapping.
			if (ex is InvalidMetadataNativeException)
			{
				throw ex;
			}
			throw new InvalidMetadataNativeException(reasons[reason] + "error calling IImageMetadata::GetMetadata", ex);
		}
	}
	#endregion
	#region ExceptionClasses
	public abstract class ImageMetadataException : Exception {
		protected ImageMetadataException() {
		}
		protected ImageMetadataException(string reason) : base(reason) {
		}
		protected ImageMetadataException(string reason, Exception ex) : base(reason, ex) {
		}

	}

	public class ParseMetadataException : ImageMetadataException {
		public ParseMetadataException(string reason) : base(reason) {
		}

		/// <summary>
		/// The node's ToString text is appended directly to reason; a null node throws
		/// NullReferenceException before the base constructor runs.
		/// </summary>
		public ParseMetadataException(string reason, System.Xml.XmlNode node) :base( reason+node.ToString()) {
		}

		public ParseMetadataException(System.Xml.XmlNode node) :base("Parse Error: "+node.ToString()) {
		}
		

	}

	public class InvalidMetadataTranslationClassException : ImageMetadataException {

		public InvalidMetadataTranslationClassException(string name, string nspace) : base("Can not load " + nspace + "." + name + "for conversion") {
		}
		public InvalidMetadataTranslationClassException(string reason) : base(reason) {
		}

		public InvalidMetadataTranslationClassException() : base("Can not load class") {
		}
	}
	public class InvalidMetadataPropertyBagException : ImageMetadataException {
		public InvalidMetadataPropertyBagException(string reason) : base(reason) {
		}
		public InvalidMetadataPropertyBagException() : base("Data retrieval was already tried and failed") {
		}

	}
	public class InvalidMetadataNativeException : ImageMetadataException {
		public InvalidMetadataNativeException() : base("Could not access the ExtractMetadata.DLL or an associated COM interface.") {
		}
		public InvalidMetadataNativeException(string reason) : base(reason) {
		}
		public InvalidMetadataNativeException(string reason, Exception inner) : base(reason, inner) {
		}
	}

	/// <summary>
	/// Base of the date and data format exceptions below, so catching it also catches them.
	/// </summary>
	public class InvalidFileMetaDataException : ImageMetadataException {

		public InvalidFileMetaDataException() {
		}
		public InvalidFileMetaDataException(string reason) : base(reason) {
		}
		public InvalidFileMetaDataException(string reason, Exception inner) : base(reason, inner) {
		}
	}

	public class InvalidMetadataDateFormatException : InvalidFileMetaDataException {
		public InvalidMetadataDateFormatException(string reason) : base(reason) {
		}
	}

	public class InvalidMetadataDataFormatException : InvalidFileMetaDataException {
		public InvalidMetadataDataFormatException(string reason) : base(reason) {
		}
	}
	/// <summary>
	/// In debug builds DebugEx.Assert passes this to throwException, which throws it as the inner
	/// exception of an InvalidMetadataNativeException.
	/// </summary>
	public class AppFailureException : ImageMetadataException {
		public AppFailureException(string reason) : base(reason) {
		}
	}
	public class WritingReadOnlyMetadataException : ImageMetadataException {
		public WritingReadOnlyMetadataException(string reason)
			: base(reason) {
			// Stores the read-only error code in the exception's Data dictionary under key 0, so
			// handlers can read it without parsing the message.
			Data[0] = RmgErrorEnum.EM_READONLYTAG;
		}
	}
	#endregion ExceptionClasses
}
