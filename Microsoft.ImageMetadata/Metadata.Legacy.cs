/*
 * Legacy loading paths for CR2 and CRW files, chosen by the file extension. tryPreOldParsing sends
 * .cr2 files to tryOldCr2, which checks the header with oldCr2Type and finds where the embedded
 * data ends. It then reads values through the older extractor with loadOldWay and rewrites the
 * file, truncated, with doMagicCr2FileReplace; a true result lets load skip its regular read. For
 * .crw, tryPostOldParsing later lets tryOldCrw fill flagged values from a .thm sidecar. Values map
 * between the two schemes through each tag's PhotoInfoV1 key, which is an index into tagData.
 */
using System;
using System.IO;
using ExtractMetadata;
namespace Microsoft.ImageMetadata
{
	public partial class Metadata
	{
		/// All of this are the old styled 'ImageFileProxy' mappings 
		/// Most of this code is just copied/pasted from the old ImageFileProxy implementation
		private class OldStuff
		{
			/// <summary>
			/// Tag number sent to the older extractor; the static constructor copies these, in
			/// tagData order, into tags.
			/// </summary>
			internal UInt32 tag;
			/// <summary>
			/// Marks the entries that tryOldCrw, and loadOldWay when onlyXmpIptc is set, are
			/// allowed to fill.
			/// </summary>
			internal Boolean iptcXmp;
			internal OldStuff(UInt32 x, Boolean b)
			{
				tag = x; iptcXmp = b;
			}
		}
		/// <summary>
		/// Same length and order as tagData, so the older extractor's result lines up with tagData
		/// by index.
		/// </summary>
		private static UInt32[] tags;
		/// <summary>
		/// An entry's position is the legacy index held in a tag's PhotoInfoV1 key, so reordering
		/// or removing entries shifts every mapping.
		/// </summary>
		private static OldStuff[] tagData = new OldStuff[]
		{
			new OldStuff(38, false),
			new OldStuff(120, false),
			new OldStuff(83, false),
			new OldStuff(84, false),
			new OldStuff(75, false),
			new OldStuff(92, false),
			new OldStuff(79, false),
			new OldStuff(213, true),
			new OldStuff(214, true),
			new OldStuff(202, false),
			new OldStuff(204, true),
			new OldStuff(215, true),
			new OldStuff(197, true),
			new OldStuff(203, true),
			new OldStuff(207, true),
			new OldStuff(212, true),
			new OldStuff(210, true),
			new OldStuff(209, true),
			new OldStuff(192, true),
			new OldStuff(211, true),
			new OldStuff(200, true),
			new OldStuff(205, true),
			new OldStuff(208, true),
			new OldStuff(198, true),
			new OldStuff(195, true),
			new OldStuff(201, true),
			new OldStuff(199, false),
			new OldStuff(222, true),
			new OldStuff(131, false),
			new OldStuff(132, false),
			new OldStuff(133, false),
			new OldStuff(134, false),
			new OldStuff(135, false),
			new OldStuff(31, false),
			new OldStuff(32, false),
			new OldStuff(62, false),
			new OldStuff(106, false),
			new OldStuff(107, false),
			new OldStuff(216, false),
			new OldStuff(217, false),
			new OldStuff(218, false),
			new OldStuff(219, false),
			new OldStuff(220, false),
			new OldStuff(221, false)
		};

		/// <summary>
		/// Needs at least 12 bytes in buffer. It checks bytes 0-2, then 8-11, then 4-7 against the
		/// header chosen by fileType; byte 3 is not checked. A mismatch in either of the first two
		/// groups yields OLD_CRW_FILE, and a mismatch only in 4-7 yields OLD_CR2_FILE, each ORed
		/// with fileType. Example: fileType NOT_OLD_FILE (0), with only bytes 4-7 differing from
		/// pureCr2Header, gives 1 | 0 = OLD_CR2_FILE.
		/// </summary>
		private int oldCr2Type(byte[] buffer, int fileType)
		{
			byte[] bytes = fileType == NOT_OLD_FILE ? pureCr2Header : pureTifHeader;

			Boolean ok = true;
			for (int i = 0; i < 3; ++i)
			{
				if (buffer[i] != bytes[i])
				{
					ok = false;
					break;
				}
			}
			if (!ok)
			{
				return OLD_CRW_FILE | fileType;
			}
			for (int i = 8; i < 12; ++i)
			{
				if (buffer[i] != bytes[i])
				{
					ok = false;
					break;
				}
			}
			if (!ok)
			{
				return OLD_CRW_FILE | fileType;
			}
			for (int i = 4; i < 8; ++i)
			{
				if (buffer[i] != bytes[i])
				{
					ok = false;
					break;
				}
			}
			if (!ok)
			{
				return OLD_CR2_FILE | fileType;
			}
			return fileType;
		}

		/// just does some string transformations 
		private String getTempFilename()
		{
			// The temporary name sits in the file's own directory and keeps its extension.
			FileInfo fileInfo = new FileInfo(owner.Name);
			String dir = fileInfo.DirectoryName;

			return dir + "\\mumble" + fileInfo.Extension;
		}

		/// this is code that was copied directly from the previous implementation of this file
		private Boolean doMagicCr2FileReplace(uint truncLength, bool cr2)
		{
			Boolean okFlag = false;

			BinaryWriter binaryWriter = null;
			BinaryReader binaryReader = null;
			FileInfo theFileToBeModified = null;

			try
			{
				// First, slice off the excess jpeg data
				UInt32 bufferSize = 65536;
				byte[] buffer = new byte[bufferSize];
				// The 12-byte header is written fresh, so only truncLength minus 12 bytes are
				// copied, in 65536-byte chunks plus a remainder. Example: truncLength 4096 gives
				// 4084 bytes, 0 full loops and a remainder of 4084, producing a 4096-byte file.
				UInt32 bytesLeftToRead = truncLength - (uint)pureTifHeader.Length;
				UInt32 loops = bytesLeftToRead / bufferSize;
				bytesLeftToRead %= bufferSize;

				theFileToBeModified = new FileInfo(owner.Name);
				String tmpFilename = getTempFilename();
				// The original is renamed first and a new file is created under its name; the
				// temporary copy is deleted only once the copy has finished, and put back if it
				// has not.
				theFileToBeModified.MoveTo(tmpFilename);
				binaryWriter = new BinaryWriter(File.Create(owner.Name));
				binaryReader = new BinaryReader(File.OpenRead(tmpFilename));

				binaryWriter.Write(cr2 ? pureCr2Header : pureTifHeader);
				// This just skips the first chunk that I just wrote
				binaryReader.Read(buffer, 0, pureTifHeader.Length);

				for (uint i = 0; i < loops; ++i)
				{
					buffer = binaryReader.ReadBytes((int)bufferSize);
					binaryWriter.Write(buffer);
				}
				buffer = binaryReader.ReadBytes((int)bytesLeftToRead);
				binaryWriter.Write(buffer);
				binaryWriter.Flush();
				binaryWriter.Close();
				// Nulling each handle keeps the cleanup below from closing it a second time.
				binaryWriter = null;
				binaryReader.Close();
				binaryReader = null;

				theFileToBeModified = new FileInfo(tmpFilename);
				theFileToBeModified.Delete();
				okFlag = true;
			}
			catch (System.Exception)
			{
			}

			if (binaryWriter != null) binaryWriter.Close();
			if (binaryReader != null) binaryReader.Close();
			// On failure, the file at owner.Name is deleted and theFileToBeModified is moved back
			// to that name, but only when its full name differs from owner.Name; after the MoveTo
			// above, it names the temporary copy.
			if (!okFlag && theFileToBeModified != null && theFileToBeModified.FullName != owner.Name)
			{
				File.Delete(owner.Name);
				theFileToBeModified.MoveTo(owner.Name);
			}

			return okFlag;
		}

		/// another copy/paste from the old implementation of this file
		private System.Array loadOldWay(out System.Boolean[] tempDirty, Boolean onlyXmpIptc, String filename)
		{
			try
			{
				if (em1Extract == null)
					em1Extract = new CExtractMetadataClass();

				// Sized by the policy's raw tag count, not by the legacy list; tags without a
				// legacy mapping stay null.
				System.Array newValues = System.Array.CreateInstance(typeof(System.Object), policy.RawTagCount);

				String[] oldValues = (String[])em1Extract.GetMetadata(filename,
					(EMD_EM1ONLY | EMD_FORMAT | EMD_FOR_IMAGEMETADATA),
					tags,
					null);

				// A result whose length differs from tags cannot be mapped by legacy index, so the
				// load is abandoned.
				if (tags.Length != oldValues.Length)
				{
					tempDirty = null;
					return null;
				}

				// retrofit new values to old
				tempDirty = new Boolean[policy.RawTagCount];
				for (int i = 0; i < policy.RawTagCount; ++i)
				{
					Tag tag = (Tag)policy.getTag(i);
					String tagNumber = tag.getKeyedValue("PhotoInfoV1");
					tempDirty[i] = false;
					if (!System.String.IsNullOrEmpty(tagNumber))
					{
						// Example: a tag whose PhotoInfoV1 key is "7" takes oldValues[7], the
						// value for tagData[7].
						int legacyIndex = Int32.Parse(tagNumber);
						// With onlyXmpIptc false, every mapped tag is copied; with it true, only
						// tags whose tagData entry is flagged are copied.
						if (onlyXmpIptc == false || tagData[legacyIndex].iptcXmp == true)
						{
							newValues.SetValue(oldValues[legacyIndex], i);
							// Read-only and policy-only tags take the value but are not marked
							// dirty.
							if (tag.WriteFlags != Policies.READONLY && tag.WriteFlags != Policies.PAY_FORWARD)
								tempDirty[i] = true;
						}
					}
				}
				return newValues;
			}
			catch (System.Exception)
			{
				// Any failure, including a key that is not an integer or falls outside tagData,
				// ends with both results null.
				tempDirty = null;
			}
			return null;
		}

		/// this was the old CRW parsing routine
		private void tryOldCrw(out System.Boolean[] tempDirty, System.Array values)
		{
			Boolean canParse = false;
			tempDirty = null;

			// If any flagged tag already has a value from the regular read, the sidecar is not
			// consulted and tempDirty stays null.
			for (int i = 0; i < policy.RawTagCount; ++i)
			{
				Tag tag = (Tag)policy.getTag(i);
				String tagNumber = tag.getKeyedValue("PhotoInfoV1");
				if (!System.String.IsNullOrEmpty(tagNumber))
				{
					int legacyIndex = Int32.Parse(tagNumber);
					if (values.GetValue(i) != null && tagData[legacyIndex].iptcXmp == true)
					{
						canParse = true;
						break;
					}
				}
			}
			if (canParse)
			{
				return;
			}
			try
			{
				String filename = owner.Name;
				// Names shorter than five characters are skipped; the last three characters are
				// replaced, so "a.crw" becomes "a.thm".
				if (filename.Length < 5)
				{
					return;
				}
				filename = filename.Substring(0, filename.Length - 3) + "thm";
				if (!File.Exists(filename))
				{
					return;
				}
				// The sidecar is read through the policy's COM object with the same flags and
				// error array as the main read, and COM objects in the result are released before
				// use.
				Array sidecarValues = policy.ComClass.GetMetadata(filename, em3Flags, null, errorCodes, ref fileFlags, null);
				ReleaseComObjectsInArray(sidecarValues);
				tempDirty = new Boolean[policy.TagCount];

				for (int i = 0; i < policy.RawTagCount; ++i)
				{
					Tag tag = (Tag)policy.getTag(i);
					String tagNumber = tag.getKeyedValue("PhotoInfoV1");
					tempDirty[i] = false;
					if (!System.String.IsNullOrEmpty(tagNumber))
					{
						int legacyIndex = Int32.Parse(tagNumber);
						// Only flagged tags with a non-null sidecar value overwrite values;
						// read-only and policy-only tags take the value without being marked
						// dirty.
						if (tagData[legacyIndex].iptcXmp == true)
						{
							Object valueHolder = sidecarValues.GetValue(i);
							if (valueHolder != null)
							{
								values.SetValue(valueHolder, i);
								if (tag.WriteFlags != Policies.READONLY && tag.WriteFlags != Policies.PAY_FORWARD)
									tempDirty[i] = true;
							}
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// this was the old CR2 parsing routine 
		private bool tryOldCr2(String filename, out System.Array returnValues, out System.Boolean[] tempDirty)
		{
			Boolean replacedFile = false;
			returnValues = null;
			tempDirty = null;

			FileStream fileStream = null;
			try
			{
				fileStream = new FileStream(filename, FileMode.Open);
				byte[] buffer = new byte[16];
				// A file shorter than 16 bytes skips the legacy path, and the method returns
				// false.
				int bytesRead = fileStream.Read(buffer, 0, 16);
				if (bytesRead == 16)
				{
					int headerType = oldCr2Type(buffer, NOT_OLD_FILE);
					// Only the low seven bits are compared with OLD_CR2_FILE.
					if ((headerType & 0x7f) == OLD_CR2_FILE)
					{
						byte[] buffer2 = new byte[4];
						// Now we have to parse this stupid CR2 file.
						UInt32 trueIndex1 = buffer[4];
						Boolean canParse = true;
						// Bytes 4-7 are read little-endian as an offset: byte 4, plus byte 5
						// shifted 8, byte 6 shifted 16 and byte 7 shifted 24. Bytes 00 10 00 00
						// give 0x1000 = 4096.
						for (int i = 5; i < 8; ++i)
						{
							trueIndex1 += (UInt32)buffer[i] << (((i - 4)) * 8);
						}

						// Four bytes, starting three before that offset, are read to locate the FF
						// D9 pair.
						fileStream.Seek(trueIndex1 - 3, SeekOrigin.Begin);

						bytesRead = fileStream.Read(buffer2, 0, 4);
						fileStream.Close();
						fileStream = null;
						// FF D9 00 at offset minus 3 moves the cut one byte earlier, dropping the
						// zero. FF D9 at offset minus 2 keeps the offset as the length. Any other
						// bytes stop the legacy path.
						if (buffer2[0] == 0xFF && buffer2[1] == 0xD9 && buffer2[2] == 0)
						{
							trueIndex1--;
						}
						else if (buffer2[1] != 0xFF || buffer2[2] != 0xD9)
						{
							canParse = false;
						}
						if (canParse)
						{
							// Values are read with the older extractor before the rewrite, so they
							// come from the file as it was.
							returnValues = loadOldWay(out tempDirty, false, owner.Name);
							if (returnValues != null)
							{
								// A failed rewrite leaves the original in place and the regular
								// read follows.
								replacedFile = doMagicCr2FileReplace(trueIndex1, true);
							}
						}
					}
				}
			}
			catch (System.Exception)
			{
				returnValues = null;
			}
			finally
			{
				if (fileStream != null)
					fileStream.Close();
			}
			// True only when the file was rewritten, which requires returnValues to be non-null;
			// load then skips its regular read and uses returnValues.
			return replacedFile;
		}

		/// handle some old cruft dependant on 'old' legacy file types
		private bool tryPreOldParsing(out Array returnValues, out Boolean[] tempDirty, out int oldFileType)
		{
			// The extension tests use a lowercased copy of the name, so they ignore case.
			String lc = owner.Name.ToLower();
			if (lc.EndsWith(".cr2"))
			{
				oldFileType = OLD_CR2_FILE;
				return tryOldCr2(lc, out returnValues, out tempDirty);
			}
			// CRW and NEF only record the type and return false, so the regular read runs for
			// them; CRW is revisited afterwards through tryPostOldParsing.
			if (lc.EndsWith(".crw"))
			{
				oldFileType = OLD_CRW_FILE;
				returnValues = null;
				tempDirty = null;
				return false;
			}
			if (lc.EndsWith(".nef"))
			{
				oldFileType = OLD_NEF_FILE;
				returnValues = null;
				tempDirty = null;
				return false;
			}
			oldFileType = NOT_OLD_FILE;
			returnValues = null;
			tempDirty = null;
			return false;
		}

		/// handle some old cruft dependant on 'old' legacy file types
		private void tryPostOldParsing(int oldFileType, out Boolean[] tempDirty, Array returnValues)
		{
			// Only OLD_CRW_FILE has a post step; every other type leaves tempDirty null.
			switch (oldFileType)
			{
				case OLD_CRW_FILE:
					tryOldCrw(out tempDirty, returnValues);
					break;
				default:
					tempDirty = null;
					break;
			}
		}
	}
}
