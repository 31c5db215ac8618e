/*
 * The contract every translator here implements: it converts a value in and out for a given tag
 * and produces a plain intrinsic value.
 */
namespace Microsoft.ImageMetadata
{
    public interface ITranslateRawValue
    {
        object translateIn(object obj, BasicTagNode tag);
        object translateOut(object obj, BasicTagNode tag);
        object convertToIntrinsic();
    }
}
