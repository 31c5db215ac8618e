/*
 * Holds cached boxed booleans and the list item used by MonthCalendarContainer. The item's default
 * style is keyed by its own type, and its right-button handler replaces the base one with an empty
 * body.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.PhotoToolboxFoundation
{
    internal static class BooleanBoxes
    {
        /// <summary>
        /// Shared boxes let callers return one object per boolean value instead of allocating a new
        /// box each time.
        /// </summary>
        internal static readonly object TrueBox = true;
        internal static readonly object FalseBox = false;

        internal static object Box(bool value)
        {
            if (value)
                return TrueBox;
            else
                return FalseBox;
        }
    }//end of class BooleanBoxes

    public class MonthCalendarItem : ListBoxItem 
    {
        static MonthCalendarItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarItem), new FrameworkPropertyMetadata(typeof(MonthCalendarItem)));
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        { //a right click does not select the item.
        }
    }
}
