/*
 * Holds an ordered list of URational values. translateIn fills the inherited values array from
 * URational items, double, ulong or long arrays, or a single other object, and translateOut turns
 * each member back into a ulong. The parameterless constructor sets a bracketed display format for
 * the inherited string form.
 */
namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// Unsigned rational class wraps an array of unsigned rational data.
    /// </summary>
    public class URationalArray : ExtendedValueArray
    {
        public URationalArray()
        {
            Format = "[{0}]"; 
        }

        /// <summary>
        /// Helper function to answer the intrinistic question of
        /// what the TranslateOut should output if there is no
        /// specific intention of what value is desired in the
        /// translateOut call.
        /// </summary>
        /// <returns></returns>
        public override object convertToIntrinsic()
        {
            return null;
        }

        public override object translateOut(object obj, BasicTagNode tag)
        {
            ExtendedValueArray va = obj as ExtendedValueArray;
            ulong[] objs = new ulong[va.Length];
            for (int i = 0; i < va.Length; i++)
            {
                ExtendedValue ev = (ExtendedValue)va[i];
                // A null member becomes 0, and every other member is cast from its own
                // translateOut result, so the output matches the array's length.
                objs[i] = ev == null ? 0 : (ulong)ev.translateOut(ev, tag);
            }
            return objs;
        }
        public override object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }
            // An existing URationalArray is returned unchanged instead of being copied into this
            // instance.
            if (obj is URationalArray)
            {
                return obj;
            }
            if (obj is URational[])
            {
                // A URational[] is referenced, not copied, so later changes to the caller's array
                // show through.
                values = (URational[])obj;
            }
            else if (obj is URational)
            {
                values = new URational[1];
                values[0] = (URational)obj;
            }
            else if (obj is double[])
            {
                double[] src = (double[])obj;
                int length = src.Length;
                values = new URational[length];
                for (int i = 0; i < length; i++)
                {
                    values[i] = new URational(src[i]);
                }
            }
            else if (obj is ulong[])
            {
                ulong[] src = (ulong[])obj;
                int length = src.Length;
                values = new URational[length];
                for (int i = 0; i < length; i++)
                {
                    values[i] = new URational(src[i]);
                }
            }
            else if (obj is long[])
            {
                // long[] is accepted as well as ulong[]; each value is passed to the URational
                // constructor.
                long[] src = (long[])obj;
                int length = src.Length;
                values = new URational[length];
                for (int i = 0; i < length; i++)
                {
                    values[i] = new URational(src[i]);
                }
            }
            else
            {
                values = new URational[1];
                values[0] = new URational(obj);
                // Other input becomes one URational that is asked to translate the object. A null
                // result makes translateIn return null.
                values[0] = ((ITranslateRawValue)values[0]).translateIn(obj, null);
                if (values[0] == null)
                {
                    return null;
                }
            }

            return this;
        }
    }
}
