/*
 * A plain control whose default style lookup is keyed by its own type, so a theme style defines
 * its whole look.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.PhotoToolboxFoundation
{
    public class MonthCalendarTitle : Control
    {
        static MonthCalendarTitle()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarTitle), new FrameworkPropertyMetadata(typeof(MonthCalendarTitle)));
        }
    }
}
