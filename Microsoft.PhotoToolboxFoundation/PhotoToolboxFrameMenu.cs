namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// The frame's menus that a unit can ask for through getFrameMenu.
    /// </summary>
    public enum PhotoToolboxFrameMenu
    {
        FILE_MENU,
        VIEW_MENU,
        TOOLS_MENU,
        TASKS_MENU,
        HELP_MENU
    }
}
