/*
 * A ListBox that wraps each item in a MonthCalendarItem, unless the item already is one, in which
 * case the item serves as its own container.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.PhotoToolboxFoundation
{
    public class MonthCalendarContainer : ListBox
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MonthCalendarItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MonthCalendarItem();
        }
    }
}
