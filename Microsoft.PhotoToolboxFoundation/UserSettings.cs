using System;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// The base of the settings that ApplicationState keeps per user; each subclass is written
    /// with the XML serializer.
    /// </summary>
    [Serializable]
    public class UserSettings
    {
    }
}
