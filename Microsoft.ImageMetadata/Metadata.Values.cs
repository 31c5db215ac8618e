using System;

namespace Microsoft.ImageMetadata
{
	public partial class Metadata
	{
		private Boolean[] dirty;
		private Object[] values;
		private UInt32 em3Flags;
		private UInt32 fileFlags;
		private MetadataPolicy policy;
		private System.Array errorCodes;
		private ImageFileProxy owner;
		private System.Exception loadException;


		/// <summary>
		/// setUpDirty and setUpValues call each other, but each allocates only while its array is
		/// null, so the recursion stops after one round.
		/// </summary>
		private void setUpDirty()
		{
			if (dirty == null)
			{
				dirty = new Boolean[policy.TagCount];
				for (int i = 0; i < policy.TagCount; ++i)
					dirty[i] = false;
				setUpValues();
			}
		}

		private void setUpValues()
		{
			if (values == null)
			{
				values = new object[policy.TagCount];
				for (int i = 0; i < policy.TagCount; ++i)
					values[i] = null;
				setUpDirty();
			}
		}


		private MetadataFlags flags = new MetadataFlags(MetadataFlags.useEM3);

		internal Metadata(ImageFileProxy o) : this(MetadataPolicyManager.DefaultPolicy, o)
		{
		}

		internal Metadata(MetadataPolicy p, ImageFileProxy o)
		{
			if (p == null)
			{
				p = MetadataPolicyManager.DefaultPolicy;
			}
			policy = p;
			owner = o;
		}

		public MetadataPolicy Policy
		{
			get
			{
				return policy;
			}
			set
			{
				policy = value;
			}
		}

		public System.Object this[int index]
		{
			get
			{
				if (!Valid)
				{
					if (UseErrorCodes)
					{
						return null;
					}
					throw new InvalidMetadataPropertyBagException();
				}
				if (index < 0 || index >= policy.TagCount)
				{
					throw new System.IndexOutOfRangeException("Indirected index to values array is out of the range specified by the calling application");
				}
				return values[index];
			}
			set
			{
				if (index < 0 || index >= policy.TagCount)
				{
					throw new System.IndexOutOfRangeException("Indirected index to values array is out of the range specified by the calling application");
				}
				// Loads on first write so that the comparison works against values read from the
				// file.
				load();

				// policy.writeValue returns true if the policy has allowed us to change this value.
				if (flags.test(MetadataFlags.valid))
				{

					// now here's the drill here.  We might have already deemed this 
					// object dirty, and the dirty machinery wants to know if its 
					// been changed.  policy.writeValue could (unfortunately, for all
					// concerned) tell us that the value assigned to index is ok
					// but that the values are equal at that point.  Equal at the point 
					// of a check in the configuration engine means that _all_ 
					// fragments leading from the source to the destination are
					// equal, which means to us that nothing has really changed.
					//
					// So, to determine if we should notify the world, we need to
					// ask some questions.  Did our values array change?  If it did
					// then we need to mark the whole thing as dirty and notify
					// the world.
					if (!policy.isEqual(values, index, value))
					{
						if (policy.writeValue(index, values, dirty, value, false))
						{
							// root has changed value [index] from oldValue 
							// to newValue
							owner.internalRaiseEvent(ImageFileProxy.METADATA_VALUE, index);
						}
					}
				}
			}
		}

		private void Dirty(int index, Boolean value)
		{
			setUpDirty();
			dirty[index] = value;
		}
		public Boolean Dirty(int index)
		{
			setUpDirty();
			return dirty[index];
		}

		public Boolean Dirty()
		{
			setUpDirty();
			// Runs over values.Length, which setUpDirty makes equal to the TagCount used for
			// dirty.
			for (int i = 0; i < values.Length; ++i)
			{
				if (Dirty(i) == true)
				{
					return true;
				}
			}
			return false;
		}

		public System.Array ErrorCodes
		{
			get
			{
				return errorCodes;
			}
		}

		public Boolean UseErrorCodes
		{
			get
			{
				return flags.test(MetadataFlags.useErrorCodes);
			}
			set
			{
				flags.set(MetadataFlags.useErrorCodes, value);
			}
		}

		public Boolean EM3
		{
			get
			{
				return flags.test(MetadataFlags.useEM3);
			}
			set
			{
				flags.set(MetadataFlags.useEM3, value);
			}
		}

		public int Length
		{
			get
			{
				if (values == null)
				{
					return 0;
				}
				return values.Length;
			}
		}

		public Boolean Valid
		{
			get
			{
				if (!flags.test(MetadataFlags.loaded))
				{
					load();
				}
				return flags.test(MetadataFlags.valid);
			}
			set
			{
				if (value)
				{
					flags.set(MetadataFlags.valid);
				}
				else
				{
					flags.clear(MetadataFlags.valid);
				}
				// Setting Valid raises the source-changed event every time, even when the value
				// does not change.
				owner.internalRaiseEvent(ImageFileProxy.VALIDITY_CHANGE, null);
			}
		}

		public Boolean Loaded
		{
			get
			{
				return flags.test(MetadataFlags.loaded);
			}
		}
	}
}
