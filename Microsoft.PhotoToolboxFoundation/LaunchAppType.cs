namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// What LaunchExternalApp.launchProcess starts.
    /// </summary>
    public enum LaunchAppType
    {
        InternetLink
    }
}
