/*
 * Node types that carry a name. CodeNode adds a namespace string and, on first request, resolves
 * the type named by both from the assembly named by that namespace. SourceFileGenerator exposes
 * the same two strings under other property names: CSharpNamespace maps to Name and CSharpClass
 * maps to NameSpace.
 */
using System;
using System.Reflection;

namespace Microsoft.ImageMetadata
{
	public class BaseNode
	{
		private String name;

		public String Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public BaseNode()
		{
		}
	}

	public class CodeNode : BaseNode
	{
		private String nameSpace;
		private Type translatorType;
		private Boolean loadAttempted;

		internal String NameSpace
		{
			get
			{
				return nameSpace;
			}
			set
			{
				nameSpace = value;
			}
		}

		/// loads the translator type once, from the assembly named by NameSpace
		internal Type TranslatorType
		{
			get
			{
				if (translatorType == null && !loadAttempted)
				{
					// The flag is set before loading, so a lookup that finds no type, or an
					// Assembly.Load that throws, is not retried on later reads.
					loadAttempted = true;
					DebugEx.Assert(Name != null, "The translation interface name is missing! This is a parse error");
					DebugEx.Assert(NameSpace != null, "The translation interface namespace is missing! This is a parse error");
					Assembly assembly = Assembly.Load(NameSpace);
					if (assembly != null)
					{
						// With NameSpace "A.B" and Name "C", the type "A.B.C" is looked up in
						// assembly "A.B".
						translatorType = assembly.GetType(NameSpace + "." + Name);
					}
				}
				return translatorType;
			}
		}

		public CodeNode()
		{
		}
	}

	public class SourceFileGenerator : CodeNode
	{
		public SourceFileGenerator()
		{
		}

		public String CSharpNamespace
		{
			get
			{
				return Name;
			}
			set
			{
				Name = value;
			}
		}

		public String CSharpClass
		{
			get
			{
				return NameSpace;
			}
			set
			{
				NameSpace = value;
			}
		}
	}
}
