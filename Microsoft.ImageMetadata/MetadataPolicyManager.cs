using System;
using System.Threading;
using System.IO;


/// <summary>
/// The Microsoft.ImageMetadata namespace encapsulates the Microsoft.NET SDK for image metadata
/// </summary>
namespace Microsoft.ImageMetadata
{
	/// <summary> 
	/// This class is the main entry point to accessing and controlling metadata policy loading
	/// </summary>
	/// <remarks>
	/// This class provides the developer with a loaded default policy via the 
	/// DefaultPolicy Property.  Developers can also use this class to selectively
	/// load a variety of available policies via the loadPolicy method.  This
	/// class also provides controls to enforce a "single threaded" model
	/// for it's client(s)
	/// </remarks>
	public class
	MetadataPolicyManager
	{
		/// <summary>
		/// Instantiates a new object
		/// </summary>
		public MetadataPolicyManager()
		{
		}
		/// <summary>
		/// This method creates a new instance of the default policy
		/// </summary>
		/// <returns> MetadataPolicy object with a fully loaded policy</returns>
		static MetadataPolicy createDefPolicy()
		{
			// put a lock around serializing the policy
			MetadataPolicy p = null;
			// Parsing is serialized across threads, but each thread still gets its own policy
			// instance.
			lock (serializePolicyLock)
			{
				p = DefaultMetadataPolicy.create();
			}
			return p;
		}

		/// <summary>
		/// Gets the DefaultPolicy object
		/// </summary>
		/// <remarks>
		/// Note: The policy is loaded and cached on a per thread basis
		/// </remarks>
		public static Microsoft.ImageMetadata.MetadataPolicy DefaultPolicy
		{
			// store policy for defaults per thread instance and serialize access to the policy file
			get
			{
				// The policy is cached per thread in a named slot, so an instance is never shared
				// between threads. A thread's first access parses the policy, and later accesses
				// reuse it.
				LocalDataStoreSlot storeSlot = Thread.GetNamedDataSlot("DefaultPolicy");

				MetadataPolicy p =(MetadataPolicy) Thread.GetData(storeSlot);

				if (p == null)
				{
					p = createDefPolicy();
					Thread.SetData(storeSlot, p);
				}

				return p;
			}
		}
		/// <summary>
		/// Load a policy from a well formated xml file
		/// </summary>
		/// <param name="xmlFilename"> A complete path to the policy file</param>
		/// <returns> MetadataPolicy object with a fully loaded policy</returns>
		public MetadataPolicy
		loadPolicy(string xmlFilename)
		{
			ParseXml p = new ParseXml(xmlFilename);
			DebugEx.Assert(p!=null,"Can not instantiate parser!");
			return p.load();
		}
		/// <summary>
		/// Load a policy from a well formated xml stream
		/// </summary>
		/// <param name="xmlStream"> A Stream object consisting of the xml policy</param>
		/// <returns> MetadataPolicy object with a fully loaded policy</returns>
		public MetadataPolicy
		loadPolicy(Stream xmlStream)
		{
			ParseXml p = new ParseXml(xmlStream);
			DebugEx.Assert(p!=null,"Can not instantiate parser!");
			return p.load();
		}

		/// <summary>
		/// Static, so one lock covers every manager instance and thread.
		/// </summary>
		private static Object serializePolicyLock = new Object();
	}
}
