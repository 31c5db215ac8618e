namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// The band a task runs in; the value is the index into DispatchTaskManager.tasks, 0 first.
    /// </summary>
    public enum DispatchTaskPriority
    {
        VeryHigh = 0,
        High = 1,
        Normal = 2,
        Low = 3
    }
}
