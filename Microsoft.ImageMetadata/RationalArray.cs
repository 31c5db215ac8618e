/*
 * Holds an ordered list of Rational values and converts it to and from the raw forms that tags
 * carry. translateIn fills the inherited values array from rationals, doubles, longs or a single
 * other object, and translateOut reduces each member to a long. Every constructor sets a bracketed
 * display format, so the inherited string form prints the members joined by commas inside
 * brackets.
 */
namespace Microsoft.ImageMetadata
{
    public class RationalArray : ExtendedValueArray
    {

        public RationalArray()
        {
            Format = "[{0}]"; 
        }
        public RationalArray(long[] raw)
        {
            Format = "[{0}]";
            translateIn(raw, null);
        }
        public RationalArray(double[] raw)
        {
            Format = "[{0}]";
            translateIn(raw, null);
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
            long[] objs = new long[va.Length];
            for (int i = 0; i < va.Length; i++)
            {
                ExtendedValue ev = (ExtendedValue)va[i];
                // Each member's own translateOut result is cast to long. A null member becomes 0,
                // so the output has the same length as the array.
                objs[i] = ev == null ? 0 : (long)ev.translateOut(ev, tag);
            }
            return objs;
        }
        public override object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }
            // An existing RationalArray is returned as it is, not copied into this one.
            if (obj is RationalArray)
            {
                return obj;
            }
            if (obj is Rational[])
            {
                // A Rational[] is referenced, not copied, so later changes to the caller's array
                // show through.
                values = (Rational[])obj;
            }
            else if (obj is Rational)
            {
                values = new Rational[1];
                values[0] = (Rational)obj;
            }
            else if (obj is double[])
            {
                double[] src = (double[])obj;
                int length = src.Length;
                values = new Rational[length];
                for (int i = 0; i < length; i++)
                {
                    values[i] = new Rational((object)src[i]);
                }
            }
            else if (obj is long[])
            {
                long[] src = (long[])obj;
                int length = src.Length;
                values = new Rational[length];
                for (int i = 0; i < length; i++)
                {
                    values[i] = new Rational(src[i]);
                }
            }
            else
            {
                values = new Rational[1];
                values[0] = new Rational(obj);
                // For any other input, a single Rational is built and then asked to translate the
                // object. A null result makes the whole call return null.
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
