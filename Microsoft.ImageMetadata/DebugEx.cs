using System;

namespace Microsoft.ImageMetadata
{
	public class DebugEx
	{
		internal const uint DebugNamespace = 1U;
		internal const uint AppDebugView = 2U;// my flags and error messages
		public const int TabInc = 1; //tab when writing to debug, means "wants tab by itself"
		public const int NoReturn = 2; //return at end of the line, mean "wants no return by itself"
		public const int Ruler = 4; //delimiter len


		private static int tab = 0;
		private static uint currentlyShowing = AppDebugView;
		public static int TabStop {
			get { return tab; }
			set { tab = value; }
		}
		public static uint CurrentViewing {
			get { return currentlyShowing; }
			set { currentlyShowing = value; }
		}
		/// <summary>
		/// Verify the condition
		/// </summary>
		/// <param name="condition">
		/// if it is true, the applicaiton will continue. If it not, the reason would be
		/// written into debug and applicaiton will close.
		/// </param>
		/// <param name="reason"> a text to write into debug when the condition is false</param>
		public static void Assert(bool condition, string reason) {
#if DEBUG
			System.Diagnostics.Debug.Assert(condition, reason);
			if (!condition) {
				MetadataExceptionHandler.throwException(new AppFailureException(reason), MetadataExceptionHandler.NoError);
			}
#endif
		}
		/// <summary>
		/// Write the reason in debug and close appliction
		/// </summary>
		/// <param name="reason"></param>
		public static void Fail(string reason) {
#if DEBUG
			Assert(false, reason);
#endif
		}
		/// <summary>
		/// call Write with predefined debugging parameters
		/// </summary>
		/// <param name="s"></param>
		public static void Write(string s) {
#if DEBUG
			Write(currentlyShowing, 0, s);
#endif
		}
		/// <summary>
		/// call Write with predefined parameters, include tab set (you assume you will need no tab then!)
		/// </summary>
		/// <param name="i">new tab length</param>
		/// <param name="s">string to write</param>
		public static void Write(int i, string s) {
#if DEBUG
			tab = i;
			Write(currentlyShowing, 0, s);
#endif
		}
		/// <summary>
		/// write to debug output
		/// </summary>
		/// <param name="showType">how to route the what is showing. The debug output is split
		/// into many namespaces and we check teh namespace before writing, take only proper ones
		/// </param>
		/// <param name="flags">additional flags how to format the output</param>
		/// <param name="s">string to write</param>
		public static void Write(uint showType, int flags, string s) {
#if DEBUG
			if (currentlyShowing == 0 || ((currentlyShowing | DebugNamespace) & showType) == 0) {
				return;
			}
			string head = new String(' ',8);//prefer '	' - but it's not shown any more in VS!;
			int tabLen = (flags & TabInc) > 0 ? tab + 1 : tab;// if wants tab, will do it inplicitly
			if (flags == Ruler) {
				for (int r = 1; r < 10; r++) {
					System.Diagnostics.Debug.Write(head);
				}
			}
			for (int i = tabLen; i > 0; i--) {
				System.Diagnostics.Debug.Write(head);//switching to the console mode, any way a tab can not be shown!
			}
			if ((flags & NoReturn) != 0) {
				System.Diagnostics.Debug.Write(s);
			} else {
				System.Diagnostics.Debug.WriteLine(s);
			}
#endif
		}
	}
}
