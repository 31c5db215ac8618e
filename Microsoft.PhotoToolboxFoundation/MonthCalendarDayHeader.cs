/*
 * A plain control that only redirects its default style lookup to its own type, so a theme style
 * keyed by this type defines its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.PhotoToolboxFoundation
{
    public class MonthCalendarDayHeader : Control
    {
        static MonthCalendarDayHeader()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarDayHeader), new FrameworkPropertyMetadata(typeof(MonthCalendarDayHeader)));
        }
    }
}
