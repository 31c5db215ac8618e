using System;
using ExtractMetadata;

namespace Microsoft.ImageMetadata
{
	public partial class Metadata
	{
		/// Most of this code is just copied/pasted from the old ImageFileProxy implementation
		private static UInt32 IMAGECONTAINERTYPE_UNKNOWN = 0x180;
		private static UInt32 em2FileFlags = IMAGECONTAINERTYPE_UNKNOWN;
		private static UInt32 EMD_EM1ONLY = 0x0004;
		private static UInt32 EMD_FORMAT = 0x0001;
		private static UInt32 EMD_FOR_IMAGEMETADATA = 0x2000;


		/// just some temporary space for re-reading/writing this stuff
		private ExtractMetadata.CExtractMetadataClass em1Extract;

		// The newer load routine 
		// most of the code in here is the same as it was in the old implementation
		// there are just a few extra calls we need to make that are specific to the
		// configuration manager
		public void load()
		{
			if (owner.Name == null)
			{
				throw new InvalidMetadataPropertyBagException("No filename specified");
			}

			Exception exception = null;
			// Passed to the exception handler to tell which stage failed: Load before data
			// conversion, Parse during it.
			int errorState = MetadataExceptionHandler.Load;

			bool generateEvents = false;

			ExtractMetadata.CImageMetadataClass metadataCom = policy.ComClass;

			// The shared COM object is locked before this instance, so concurrent loads through
			// one policy run one at a time; without one, the instance alone is locked.
			lock ((object)metadataCom ?? this)
			{

				//only do this the first time through
				lock (this)
				{
					try
					{
						// Loaded is set after this block even on failure, so a failed load is not
						// retried.
						if (flags.test(MetadataFlags.loaded) == false)
						{
							generateEvents = true;

							flags.clear(MetadataFlags.valid);

							if (metadataCom == null)
							{
								exception = new InvalidMetadataNativeException();
							}
							else
							{
								exception = setUpErrorCodes(metadataCom);
								if (exception == null)
								{
									Array returnValues = null;
									Boolean[] tempDirty = null;
									int oldFileType = NOT_OLD_FILE;

									// Short-circuiting skips the legacy path when compatibility is
									// off; a false result from it also falls back to the regular
									// read.
									if (!policy.PhotoInfoV1Compat || !tryPreOldParsing(out returnValues, out tempDirty, out oldFileType))
									{
										// regular whole tag read
										returnValues = metadataCom.GetMetadata(owner.Name, em3Flags, null, errorCodes,
									ref fileFlags, null);
										ReleaseComObjectsInArray(returnValues);
									}

									if (policy.PhotoInfoV1Compat)
									{
										// Only CRW gets the post-read pass; it fills missing
										// IPTC/XMP values from a .thm sidecar.
										if (oldFileType == OLD_CRW_FILE)
										{
											tryPostOldParsing(oldFileType, out tempDirty, returnValues);
										}
									}

									// The arrays must exist before createDataList fills them.
									setUpDirty();
									setUpValues();

									errorState = MetadataExceptionHandler.Parse;

									policy.createDataList(returnValues, values, dirty, errorCodes);
									// Legacy values are marked dirty so that a later commit writes
									// them out in the new format.
									if (tempDirty != null)
									{
										for (int i = 0; i < policy.RawTagCount; ++i)
										{
											if (tempDirty[i])
											{
												dirty[i] = true;
											}
										}
									}

									flags.set(MetadataFlags.valid);
								} // setup error codes
							} // metadataSupportClass == null
						} // loaded
					}
					catch (System.Exception e)
					{
						exception = e;
					}
					flags.set(MetadataFlags.loaded);
				} // this
			}//metadataCom

			// we want to generate this load event whether or not
			// there is an exception attached to this load, because
			// the EM1 clients need this information later.
			if (generateEvents == true)
			{
				if (exception == null)
				{
					owner.internalRaiseEvent(ImageFileProxy.METADATA_LOADED, null);
				}
				else
				{
					// for EM1 compatibility mode, we need to be telling the client whether or not
					// the load failed, and if so, why.

					owner.internalRaiseEvent(ImageFileProxy.IMAGE_ERROR, imageLoadError);
					// With error codes on, the failure is stored rather than thrown; the indexer
					// then returns null while Valid is false.
					if (UseErrorCodes)
					{
						loadException = exception;
					}
					else
					{
						MetadataExceptionHandler.throwException(exception, errorState);
					}
				}
			}
		}

		// another major method. the only new routine here is the 
		// getReadyForWrite method on the policy.  We did some cleanup of the old code as well.

		/// commits the changes to disk
		internal void commit(System.String filename)
		{
			Exception exception = null;

			// convert the in memory data to metadata tags
			Array tags = policy.getReadyForWrite(values, dirty);

			ExtractMetadata.CImageMetadataClass metadataCom;
			lock (this)
			{
				try
				{
					metadataCom = policy.ComClass;

					if (metadataCom == null)
					{
						exception = new InvalidMetadataNativeException();
					}
					else
					{
						exception = setUpErrorCodes(metadataCom);
						if (exception == null)
						{
							metadataCom.PutMetadata(filename, em3Flags, null, errorCodes, ref fileFlags, null, tags);
						}
					}
				}
				catch (System.Exception e)
				{
					exception = e;
				}
			}
                
			if (exception != null)
			{
				MetadataExceptionHandler.throwException(exception, MetadataExceptionHandler.Save);
			}

			// Dirty flags are cleared only after a write that did not throw.
			for (int i = 0; i < dirty.Length; ++i)
			{
				dirty[i] = false;
			}
		}

        // from the old implementation - we just moved the code to accomodate document
        // changes so that we can report a cleaner API
        private Exception setUpErrorCodes(ExtractMetadata.CImageMetadataClass metadataCom)
        {
            if (UseErrorCodes)
            {
                // Returns a failure when the native and policy tag counts differ, since error
                // slots would not line up with tags.
                if (metadataCom.GetTagCount() != policy.RawTagCount)
                {
                    return new InvalidMetadataNativeException("The error list is out of sync!");
                }
                errorCodes = System.Array.CreateInstance(typeof(UInt32), policy.TagCount);
            }
            else
            {
                errorCodes = null;
            }
            return null;
        }
	}
}
