namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// The kind of image a file is, chosen from its extension by ImageList.buildImageTypeList.
    /// </summary>
    public enum ToolboxImageType
    {
        JPEG,
        TIFF,
        RAW
    }
}
