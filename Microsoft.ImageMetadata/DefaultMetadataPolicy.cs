using System.Reflection;
using System.IO;
using System.Security;

namespace Microsoft.ImageMetadata
{
	/// <summary>
	/// This class is for internal use of assembly only
	/// </summary>
	public class
	DefaultMetadataPolicy: MetadataPolicy
	{
		static internal MetadataPolicy
		create()
		{
			// load the policy file from the resource stream
			// right now, it's hard wired in
			// Note: This file is nested as a resource of this namespace specifically to
			// obscure the default, and most used policy from "well known" knowledge.
			Assembly a   =  typeof(DefaultMetadataPolicy).Assembly;
			// The resource is looked up in this assembly and must carry exactly this name.
			// A null stream reaches the parser unchecked.
			System.IO.Stream s=a.GetManifestResourceStream("Microsoft.ImageMetadata.policy.xml");

			ParseXml pXml = new ParseXml(s);
			return pXml.load();
		}
	}
}
