using System.Windows;

namespace Microsoft.PhotoToolboxFoundation
{
    public class TreeUtilities
    {
        /// <summary>
        /// The element of that name in the logical tree under element, or null.
        /// </summary>
        public static DependencyObject findLogicalChildByName(DependencyObject element, string name)
        {
            return LogicalTreeHelper.FindLogicalNode(element, name);
        }
    }
}
