using System;
namespace Microsoft.ImageMetadata
{
	/// <summary>
	/// This class manages access to the named tags and policies
	/// defined in the XML policy file
	/// </summary>
	/// <remarks>
	/// This class manages access to the named tags and policies
	/// defined in the XML policy file.  This class is SUPPOSED to
	/// be open so any library can incorporate additional functionality
	/// in an optimal way.
	/// </remarks>
	public class
	MetadataPolicy : IDisposable
		{
		public const int EM_WARN_LARGESTRING = 1;
		public const int EM_WARN_IMAGESIZE = 2;
		public const int EM_WARN_IMAGEPROPORTION = 3;
		public const int EM_WARN_LARGEBYTEARRAY = 4;
		public const int EM_WARN_INVALIDUSELESSDATA = 5;
		public const int EM_WARN_POSSIBLEINVALIDSTRING = 6;
		public const int EM_WARN_VALUETRUNCATED = 7;
		public const int EM_WARN_POSSIBLE_WIC_ERROR = 8;

		/// <summary>Bad string data (e.g. not null terminated)</summary>
		public const int EM_INVALID_STRING = 1024;
		/// <summary>Bogus count data</summary>
		public const int EM_INVALID_COUNT = 1025;
		/// <summary>Invalid data type</summary>
		public const int EM_INVALID_TYPE = 1026;
		/// <summary>Invalid data address</summary>
		public const int EM_INVALID_ADDRESS = 1027;
		/// <summary>Bad Value</summary>
		public const int EM_INVALID_VALUE = 1028;
		/// <summary>Not yet implemented meta data type</summary>
		public const int EM_NOT_IMPLEMENTED = 1029;
		/// <summary>Write attempt to a read only tag</summary>
		public const int EM_READONLYTAG = 1030;
		/// <summary>Was unable to find Tag</summary>
		public const int EM_INVALID_TAG = 1031;
		/// <summary>Out of memory</summary>
		public const int EM_MEMORY_ERROR = 1032;

		private ExtractMetadata.CImageMetadataClass extract;

		private bool defaultObjToString = false;

		private bool photoInfoV1Compat = false;

		private bool singleInstancePolicy =true;

		private int idxSoftware = -1;

		private SourceFileGenerator source;

		private Policies policies;

		private Tags tags;

		private Mimes mimes;

		private DataTypes types;

		private DataTranslators translators;

		private void
		init()
		{
			// Stays -1 when the policy has no application name tag, and then getReadyForWrite
			// stamps nothing.
			idxSoftware = (tags == null) ? -1 : getTagIndex("System_ApplicationName");
		}

		internal
		MetadataPolicy()
		{
			init();
		}

		internal
		MetadataPolicy(Tags t, Policies p)
		{
			policies = p;

			tags = t;

			init();
		}

		private bool payForward = false;

		public bool
		PayForward
		{
			get
				{return payForward;}
			set
			{
				// The lookup table is built on the first set, whichever value is set. writeForward
				// reads it without checking, so PayForward must be assigned before any
				// writeForward call.
				if (payForwardIndexList == null)
					buildPayforwardIndexList();
				payForward = value;
			}
		}

		/// <summary>
		/// Gets or Sets the source filenames
		/// </summary>
		public SourceFileGenerator
		SourceFiles
		{
			get
				{return source;}
			set
				{source = value;}
		}

		/// <summary>
		/// Gets or Sets whether to return native data types or stringified
		/// </summary>
		public bool
		DefaultObjectType
		{
			get
				{return defaultObjToString;}

			set
				{defaultObjToString=value;}
		}

		/// <summary>
		/// Gets or sets whether to honor the "PhotoInfoV1" tag (on Jpegs)
        /// Note that the FileUI override for this is always "false"
		/// </summary>
		public bool
		PhotoInfoV1Compat
		{
			get
				{return photoInfoV1Compat;}
			set
				{photoInfoV1Compat=value;}
		}

		/// <summary>
		/// Returns the list of mime types
		/// </summary>
		internal
		Mimes
		MimeList
		{
			get
				{return mimes;}
			set
				{mimes=value;}
		}

		/// <summary>
		/// Returns the list of data types
		/// </summary>
		internal
		DataTypes
		DataTypesList
		{
			get
				{return types;}
			set
				{types=value;}
		}

		/// <summary>
		/// Returns the list of data translators
		/// </summary>
		internal
		DataTranslators
		DataTranslatorsList
		{
			get
				{return translators;}
			set
				{translators=value;}
		}

		/// <summary>
		/// Gets the number of raw (i.e. fixed) tags that this policy supports
		/// </summary>
		public int
		RawTagCount
		{
			get
				{
					if(tags == null)
						return 0;
					else
						return tags.Count;
				}
		}

		/// <summary>
		/// Gets the number of raw (i.e. fixed) tags that this policy supports AFTER a file
		/// has been loaded. Before a file is loaded, this property will have the same
		/// value as the RawTagCount property.  After a file has been loaded, this
		/// property provides information on the number of raw tags for the CURRENT
		/// loaded file.
		/// </summary>
		public int
		ParsedRawTagCount
		{
			get
			{
				return RawTagCount;
			}
		}

		/// <summary>
		/// Gets the number of policy driven tags that this policy supports.
		/// This number could change as a result of loading a file.
		/// </summary>
		public int
		PolicyTagCount
		{
			get
				{
					if(policies == null)
						return 0;
					else
						return policies.Count;
				}
		}

		/// <summary>
		/// Gets the total number of tags, raw and policy driven, this policy supports
		/// </summary>
		public int
		TagCount
		{
			get
				{return (PolicyTagCount+RawTagCount);}
		}

		/// <summary>
		/// The native object is created and configured on first use and recreated after Dispose.
		/// </summary>
		internal ExtractMetadata.CImageMetadataClass
		ComClass
		{
			get
			{
				if (extract == null)
				{
					// Kept only once configured, so a failed push fails again on the next use.
					ExtractMetadata.CImageMetadataClass created = new ExtractMetadata.CImageMetadataClass();
					if (!updateComLayer(created))
						throw new Exception("Illegal Policy XML");
					extract = created;
				}

				return extract;
			}
		}

		/// <summary>
		/// Gets a BasicTagNode object based on an index value
		/// </summary>
		public BasicTagNode
		getTag(int idx)
		{
			// Tag indexes form one range: raw tags first, then policies. With 10 raw tags and 3
			// policies, index 11 is policies[1], and 13 or more throws.
			if (idx < RawTagCount)
				return tags[idx];

			idx -= RawTagCount;

			if (idx < PolicyTagCount)
				return policies[idx];

			throw new IndexOutOfRangeException(idx+"is not a valid index for the number of tags this policy supports");
		}

		/// <summary>
		/// Gets the index value of a tag in this policy based on its name
		/// </summary>
		public int
		getTagIndex(string tagName)
		{
			int idx=tags.find(tagName);
			// A raw tag name wins over a policy with the same name. Policy hits are shifted past
			// the raw range so they can go straight back into getTag.
			if (idx >-1) return idx;

			idx=policies.find(tagName);
			if (idx >-1) return idx+RawTagCount;

			return -1;
		}

		System.Collections.Generic.Dictionary<int, int[]> payForwardIndexList = null;


		private void buildPayforwardIndexList()
		{
			// Maps each raw tag index to the absolute indexes of every policy whose Fixup lists
			// it, in policy order. If policies 10 and 12 both reference tag 3, the table holds 3
			// -> [10, 12].
			payForwardIndexList = new System.Collections.Generic.Dictionary<int, int[]>();
			int i;
			for (i = RawTagCount; i < TagCount; i++)
			{
				Policy p = (Policy)getTag(i);
				int[] fixup = p.Fixup;
				int j;
				// A policy without file references adds nothing.
				for (j = 0; fixup != null && j < fixup.Length; j++)
				{
					int[] tmp;
					if (!payForwardIndexList.ContainsKey(fixup[j]))
					{
						tmp = new int[1];
					}
					else
					{
						tmp = payForwardIndexList[fixup[j]];
						// Grows the array by one per hit so the order of the policies is kept.
						int[] newArray = new int[tmp.Length+1];
						for (int k = 0; k < tmp.Length; k++)
							newArray[k] = tmp[k];
						tmp = newArray;
					} 
					tmp[tmp.Length-1] = i;
					payForwardIndexList[fixup[j]] = tmp;
				}
			}
		}

		internal bool
		writeForward(int index, object[] values, bool[] dirty, object value)
		{
			// A raw tag that no policy references is written as a plain tag.
			if (!payForwardIndexList.ContainsKey(index))
			{
				// just write the value and return
				return writeValue(index, values, dirty, value, false);
			}
			int[] indexList = payForwardIndexList[index];
			// Starts true, so a tag referenced only by non-FirstOf policies returns true without
			// writing anything. Only FirstOf policies receive the forwarded value.
			bool gotWrite = true;
			foreach (int idx in indexList)
			{
				Policy p = (Policy)getTag(idx);
				if (p.Verb == PolicyVerb.FirstOf)
					gotWrite &= writeValue(idx, values, dirty, value, false);
			}
			return gotWrite;
		}

		internal Array getReadyForWrite(object[] values, bool[] dirty)
		{
			// Holds only raw tags, since policies have no storage of their own in the file. values
			// and dirty must have at least RawTagCount entries.
			Array array = Array.CreateInstance(typeof(object), RawTagCount);
			bool gotSoftware = false;
			for (int i = 0; i < RawTagCount; i++)
			{
				// A null entry means the value in the file is kept.
				if (!dirty[i])
				{
					array.SetValue(null, i);//Allow reading back out whatever was somewhere in the file.
				}
				else
				{
					gotSoftware = true;
					if (values[i] == null)
					{
						// A dirty null is sent as an empty string so the tag is cleared, not left
						// as it was.
						array.SetValue(string.Empty, i);
					}
					else
					{
						//translateOut
						int tIdx = tags[i].DataTranslatorIdx;
						if (tIdx == -1)
						{
							//no translator, send value directly
							array.SetValue(values[i], i);
						}
						else
						{
							Type translatorType = translators[tIdx].TranslatorType;
							bool haveRawValue = false;
							if (translatorType != null)
							{
								//instantiate the class
								Object obj = Activator.CreateInstance(translatorType);
								if (obj != null)
								{
									//get the return value from the translator's translateOut method
									//it will either be a single string, or an array of strings
									array.SetValue(((ITranslateRawValue)obj).translateOut(values[i], tags[i]), i);
									haveRawValue = true;
								}
							}
							if (!haveRawValue)
							{
								//if we didn't find the translator, throw an exception
								throw new InvalidMetadataTranslationClassException(translators[tIdx].Name, translators[tIdx].NameSpace);
							}
						}
					}
				}
			}
			// The application name is stamped only when at least one tag changed. It also
			// overwrites the cached value and marks nothing dirty.
			if (gotSoftware == true && idxSoftware > -1)
			{
				values[idxSoftware] = "Fabrikam Pro Photo Tools";
				array.SetValue(values[idxSoftware], idxSoftware);
			}
			return array;
		}

		private bool writeDifferentValueOnly(object newValue, int index, object[] values, bool[] dirty)
		{
			// Equal values leave both values and dirty untouched and report no write.
			if (isEqual(values, index, newValue))
			{
				return false;
			}
			values[index] = newValue;
			// A null dirty array copies the value without marking it for writing.
			if (dirty != null)
				dirty[index] = true;
			return true;
		}

		internal bool
		writeValue(int index, object[] values, bool[] dirty, object value,bool
				   insidePolicy)
		{
			int flag;

			if (index < RawTagCount)
			{
				flag = tags[index].WriteFlags;

				// was there a "readonly" flag, or a "pay forward" flag outside a policy?
				if (flag == Policies.READONLY || (flag == Policies.PAY_FORWARD && !insidePolicy))
					throw new WritingReadOnlyMetadataException("Can not write to " +tags[index].Name+". This is a read only tag");

				// was there a "not null" flag, but there was also a null value?
				// and it wasn't from inside a policy, since then it would be
				// "ignore if null"
				if ((flag == Policies.NOT_NULL) && (value == null))
				{
					// Inside a policy a refused write is skipped silently, so the other references
					// still get written.
					if (insidePolicy)
						return false;
					else
						throw new WritingReadOnlyMetadataException("Can not write to " + tags[index].Name + ". This tag can not be modified");
				}

				// don't write the same value more than once!
				return (writeDifferentValueOnly(convertData(value,index),index,values,dirty));
			}

			// we're working with a policy-based tag
			else
			{
				int policyIndex = index - RawTagCount;
				Policy p = policies[policyIndex];
				int [] fixup = p.Fixup;
				bool gotWrite = false;

				// we can't "write" to a policy tag that doesn't have file
				// references.  This error condition probably indicates that
				// the policy tag in question has an XPath that wasn't found
				// in the parsed file
				if (fixup == null)
					throw new WritingReadOnlyMetadataException("Can not write to " +p.Name+ ". There are no file reference tags");

				// workspace for array values
				object[] newValue = null;

				// For Combine, the current referenced values plus the new value (as the last
				// element) go to the translator. The translator must return one value per fixup
				// entry. With 2 references the input is [ref0, ref1, new] and the output has
				// length 2.
				if (p.Verb == PolicyVerb.Combine)
				{
					newValue  = new object[fixup.Length+1];
					newValue[fixup.Length] = value;

					int idx;
					// the last entry in the array will be the new "value."
					// fill in the rest of the array values with the existing
					// file references
					for (idx = 0;idx<fixup.Length; idx++)
						newValue[idx] = values[fixup[idx]];

					// we need to be able to translate from "one (or more)"
					// values into N values in order to write back to the file.

					// get the translator (if any) for this policy...

					int idxTranslator = policies[index - RawTagCount].DataTranslatorIdx;
					if (idxTranslator == -1)
						throw new InvalidMetadataTranslationClassException("No translator for " + p.Name);

					// get the translator type info
					Type translatorType = translators[idxTranslator].TranslatorType;
					if (translatorType == null)
						throw new InvalidMetadataTranslationClassException(translators[idxTranslator].Name,translators[idxTranslator].NameSpace);

					// create the translator class
					ITranslateRawValue translator = (ITranslateRawValue)Activator.CreateInstance(translatorType);

					if (translator == null)
						throw new InvalidMetadataTranslationClassException(translators[idxTranslator].Name,translators[idxTranslator].NameSpace);
					// and use the class to "explode" the input array out into the
					// N
					newValue = (object[]) translator.translateOut(newValue,policies[index-RawTagCount]);
				}
				else
				{
					// in this case, we have at least one AND each reference gets written with the SAME value
					newValue = new object[fixup.Length];
					for (int i = 0; i < fixup.Length; i++)
						newValue[i] = value;
				}
				// fixup[idx2] is a raw tag index, and writeFlags takes the position within the
				// policy. READONLY and PAY_FORWARD references are never changed from here.
				for (int idx2 = 0; idx2 < fixup.Length; idx2++)
				{
					int idx = fixup[idx2];
					int flag2;

					flag2 = p.writeFlags(idx2);

					// if it's a READONLY or PAY_FORWARD, we ignore it

					switch (flag2)
					{
						case (Policies.READONLY):
						case (Policies.PAY_FORWARD):
							break;

							// if it's NOT_NULL, write it, but if it's value is
							// null, ignore that

						case (Policies.NOT_NULL):
						case (Policies.IGNORE_IF_NULL):
							// The recursive call runs the raw tag checks with insidePolicy set, so
							// a refused NOT_NULL write is skipped instead of thrown.
							if (!writeValue(idx,values,dirty,newValue[idx2], true))
								continue;
							gotWrite = true;
							break;

							// if it's always write even if it's null, do that.

						case (Policies.OVERWRITE_IF_NULL):
							// Writes the new value even when it is null.
							if(writeValue(idx,values,dirty,newValue[idx2],true))
								gotWrite = true;
							break;
					}
				}
				// The policy's own cached value is updated only when a reference was written and
				// the value differs, and that decides the result.
				if (gotWrite)
					gotWrite &= writeDifferentValueOnly(convertData(value,index),index,values,dirty);
				return (gotWrite);
			}
		}

		private object defaultObjectType(object o)
		{
			if (defaultObjToString)
				return o.ToString();
			else
				return o;
		}

		public bool
		isEqual(object[] values, int index,object newValue)
		{
			// Null and an empty string count as equal, so clearing an already empty tag makes no
			// write.
			if (values[index]==null)
			{
				if (newValue == null)
					return true;
				else if (newValue is string)
				{
					if(String.IsNullOrEmpty((string)newValue))
					{
						return true;
					}
				}
			}
			else if (newValue != null)
			{
				if (newValue.Equals(values[index]))
					return true;
				// A string is also compared with the ToString of a non-string value, so "5"
				// matches a stored 5.
				if (newValue is string && (!(values[index] is string)))
					if (newValue.Equals(values[index].ToString()))
						return true;
			}
			return false;
		}

		// Push the policy into the Com Layer send back true if all goes well
		private bool
		updateComLayer(ExtractMetadata.CImageMetadataClass extract)
		{
			// Returns false without touching the native object. After a single-instance push mimes
			// is null, so a second push also fails.
			if (mimes == null)
				return false;

			// collect all the mime types in to an array
			int allMimes = mimes.Count;
			Array sMime = Array.CreateInstance(typeof(string),allMimes);
			uint nMimes = 0;
			Array dMime = Array.CreateInstance(typeof(uint),allMimes);
			uint deMime = 0;

			int idx;

			// Calculate the total number of mime types
			for(idx = 0; idx<allMimes; idx++)
			{
				// Only non-alias mimes get their own column of paths. Aliases reuse a basic mime's
				// column.
				if(mimes[idx].Alias == null)
					nMimes++;
			}

			// One path slot per tag per basic mime, with two flag slots (render flags, then
			// variant type) per path. With 3 mimes, one of them an alias, and 5 tags: nMimes 2, 10
			// paths, 20 flags.
			uint bMimes = nMimes * (uint)tags.Count;

			// Allocate the output array for paths
			Array tagPaths = Array.CreateInstance(typeof(string), bMimes);
			// Allocate the input array for basic mimes
			string[] basicMimeArr = new string[nMimes];

			// Allocate the flags array, it will be twice as big as the Paths
			Array tagFlags = Array.CreateInstance(typeof(uint),bMimes*2);

			int basicIdx = 0;

			// Copy the basic mimes out into a contiguous region
			// Get the index of the default mime.
			// Create an alias index array nonDefMime
			for(idx = 0; idx < allMimes; idx++)
			{
				sMime.SetValue(mimes[idx].GUID,idx);

				// deMime indexes the full mime list. If several mimes are marked default, the last
				// one wins.
				if (mimes[idx].Default)
					deMime = (uint)idx;

				if (mimes[idx].Alias == null)
				{
					// This is a basic mime, make it's index entry 'object relative'
					dMime.SetValue((uint)basicIdx,idx);

					// Add the Mime name to the string array
					basicMimeArr[basicIdx++] = mimes[idx].Name;
				}
			}

			// pre calculate the relative (0 based in the object) index of the alias mimes
			for(idx = 0; idx < allMimes; idx++)
			{
				// is this an alias mime?
				if (mimes[idx].Alias != null)
				{
					// try to find the name of the basic mime in our array copy
					bool foundMatch = false;
					for (basicIdx = 0; basicIdx< nMimes; basicIdx++)
					{
						// if we find the name then set the object relative number directly into the array
						if (mimes[idx].Alias.CompareTo(basicMimeArr[basicIdx]) == 0)
						{
							dMime.SetValue((uint)basicIdx,idx);
							foundMatch = true;
							break;
						}
					}

					// if we didn't find the base mime alias we have a badly formed XML
					if (!foundMatch)
						return false;
				}
			}

			// write out the paths and flags for EACH tag in the format ExtractMetadata expects

			// for simplicity we will use two counters
			// one that steps through the per mime types in the tags
			// and the other that steps though the per mime flags
			int tagPathsCnt = 0;
			int tagFlagsCnt = 0;

			// Iterate over the tags
			for(idx = 0; idx < tags.Count; idx++)
			{
				int mimeIdx;
				// iterate over the basic mimes and find the matching TagElements
				for (mimeIdx = 0; mimeIdx < nMimes; mimeIdx++)
				{
					// retrieve the basicMime
					string basicMime = basicMimeArr[mimeIdx];

					// iterate over the tag elements looking for a match to the basic Mime of our current attempt
					for(int teIdx = 0; teIdx < tags[idx].Count; teIdx++)
					{
						//Retrieve tag element name
						string elname = tags[idx].parseElement(teIdx).Name;

						// check if this element is of the same type as the base mime
						if (elname.CompareTo(basicMime)==0)
						{
							// cast the element to the tag element type
							TagElement t = (TagElement)tags[idx].parseElement(teIdx);

							// get the path out of the tag
							string path = t.Path;

							// get the render flag
							uint flags = t.Flags;

							//get the var type
							uint varType = t.VarType;
							// write out the path accordingto the current tagpaths counter
							tagPaths.SetValue(path,tagPathsCnt);

							// likewise for the flags
							tagFlags.SetValue(flags,tagFlagsCnt);
							//and the type
							tagFlags.SetValue(varType,tagFlagsCnt+1);

							// break the inner loop since we found the match to the basic mime.
							break;
						}
					}
					//increment the number of paths
					tagPathsCnt ++;

					// increment the number of flags
					tagFlagsCnt+=2;
				}
			}

			// Hand off the set of arrays to ExtractMetadata
			extract.SetFilesAndTags(sMime,dMime,nMimes,deMime,tagPaths,tagFlags);

			// some times it's OK to "throw out" the large arrays that were built
			// in the process of parsing the policy and hand that memory back to the
			// OS to garbage collect.

			if (singleInstancePolicy)
			{
				// The mime list and parse elements are dropped after the push, so this policy
				// object cannot be pushed to another native instance.
				mimes = null;

				// remove parse elements from raw tags
				for (int i = 0; i < RawTagCount; i++)
					tags[i].clearParseElements();
			}
			// and we're good!
			return true;
		}


		private object tryIntrinsic(Object obj, String typeName)
		{
			// is this a "translator" object?
			// if so we need to pick out it's return value
			if (obj is ITranslateRawValue)
			{
				ITranslateRawValue t = (ITranslateRawValue)obj;
				obj = t.convertToIntrinsic();
			}

			// A missing value or empty string becomes "0", so integer tags convert to 0 instead of
			// failing.
			if (obj == null || (obj is string) && String.IsNullOrEmpty((string)obj))
			    obj = "0";

			if (typeName.CompareTo("Int32") == 0)
			{
				return Convert.ToInt32(obj);
			}
			else if (typeName.CompareTo("Int64") == 0)
			{
				return Convert.ToInt64(obj);
			}
			else
				return defaultObjectType(obj);
		}
		/// <summary>
		/// Common method to process data for a Tag (null =default) or Policy
		/// (index relative)
		/// </summary>
		internal Object
		convertData(object obj, int index)
		{
			// Null passes through without a translator or a type conversion.
			if (obj == null)
				return null;

			// determine if we're going to handle it as a tag or policy
			bool isTag = true;

			if (index >= RawTagCount)
			{
				isTag = false;

				// make the index policy relative
				index -=RawTagCount;
			}

			// Every failure, including a missing translator class, is rethrown as
			// InvalidFileMetaDataException carrying the tag name.
			try
			{
				int dtIdx = (isTag) ? tags[index].DataTranslatorIdx : policies[index].DataTranslatorIdx;
				if (dtIdx > -1)
				{
					System.Type theClass = translators[dtIdx].TranslatorType;

					if(theClass != null)
					{
						ITranslateRawValue translator = (ITranslateRawValue)Activator.CreateInstance(theClass);

						if(translator != null)
							return translator.translateIn(obj, (isTag) ? (BasicTagNode) tags[index] : (BasicTagNode) policies[index]);
					}
					throw new InvalidMetadataTranslationClassException(translators[dtIdx].Name,translators[dtIdx].NameSpace);
				}
				else
				{
					int dIdx = (isTag) ? tags[index].DataTypeIdx : policies[index].DataTypeIdx;
					if (dIdx > -1)
					{
						string typename =types[dIdx].Name;
						return tryIntrinsic(obj, typename);
					}
					else
						return defaultObjectType(obj);
				}
			}
			catch (System.Exception ex)
			{
				throw new InvalidFileMetaDataException(string.Format("Error parsing data for tag {0}",getTag((isTag) ? index : index + RawTagCount).Name),ex);
			}
		}
		/// <summary>
		/// Common method to take the parsed Com Data Object array from ExtractMetadata
		/// and figure out it's .Net value(s)
		/// </summary>
		internal void
		createDataList(Array theArray, object[] values, bool[] dirty, Array errorCodes)
		{
			int idx;

			// first do the raw (file driven) values

			for (idx = 0; idx<theArray.Length; idx++)
			{
				try
				{
					// Dirty entries keep the caller's pending value and are not overwritten by the
					// value read from the file.
					if (!dirty[idx])
					{
						values[idx] = theArray.GetValue(idx);
						if (values[idx] != null)
							values[idx]=convertData(values[idx], idx);
					}
				}
				catch (ImageMetadataException e)
				{
					values[idx] = null;
					if(errorCodes != null)
						errorCodes.SetValue((uint)EM_INVALID_VALUE,idx);
					else
						throw e;
				}
			}
			// now process the policy driven stuff using the data from the
			// tags.

			idx = RawTagCount;
			// idx runs alongside pidx as the absolute index, and it is advanced even after an
			// error.
			for (int pidx= 0; pidx<PolicyTagCount; pidx ++)
			{
				try
				{
					if (!dirty[idx])
					{

						Policy p = policies[pidx];

						int [] fixup = p.Fixup;

						switch (p.Verb)
						{
							case (PolicyVerb.FirstOf):
							{
								if (fixup != null)
								{
									// if we have at least one entry copy the contents
									// of the first non-null entry to
									// the policy value
									int cnt;
									// FirstOf takes the first non-null reference in fixup order.
									// If all are null, the policy value is left as it was.
									for (cnt = 0; cnt < fixup.Length ; cnt ++)
									{
										int refIdx = fixup[cnt];
										if (values[refIdx] != null)
										{
											// copy the first non-null object to
											// the Image attribute
											values[idx] = convertData(values[refIdx],idx);
											break;
										}
									}
									// if there's an extra spot to write back in, we write back the original
									// unmodified values from the file

									for (int i = 0; i < fixup.Length; i++)
									{
										int flag = p.readFlags(i);
										if (flag == Policies.IMMEDIATE)
										{
											// Passes null for dirty, so the copy is not marked for
											// writing.
											writeValue(fixup[i],values,null,values[idx],true);
										}
									}
								} 
								break;
							}
							case (PolicyVerb.Combine):
							{
								// A policy without file references keeps no value.
								if (fixup == null)
									break;
								// acquire the translator for this policy...
								object[] newValues = new object[fixup.Length];
								// The referenced raw values go to the policy translator in fixup
								// order, and it folds them into one value.
								for(int i=0; i < fixup.Length; i++) 
								{
									int tag = fixup[i];
									newValues[i] = values[tag];
								}

								// and punt the whole thing to the translator to see
								// how the individual "fixup" values get collapsed into a
								// single policy value
								values[idx] = convertData(newValues, idx);
								break;
							}
							default:
								break;
						}
					}
				}
				catch (ImageMetadataException e)
				{
					values[idx] = null;
					// errorCodes shares the absolute index space with values. Without errorCodes
					// the first bad value aborts the whole load.
					if(errorCodes != null)
						errorCodes.SetValue((uint)EM_INVALID_VALUE,idx);
					else
						throw e;
				}
				idx ++;
			}
		}
		public void Dispose()
		{
			if (extract != null)
			{
				// Releases the native object now instead of waiting for finalization.
				System.Runtime.InteropServices.Marshal.ReleaseComObject(extract);
				extract = null;
			}
			GC.SuppressFinalize(this);
		}
	}
}
