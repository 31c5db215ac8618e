using System;
using System.Windows.Controls;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// A date and a time of day: WPF's date picker beside a PTTimePicker.
    /// </summary>
    public class PTDatePicker : UserControl
    {
        private DatePicker datePicker = new DatePicker();
        private PTTimePicker timePicker = new PTTimePicker();

        public PTDatePicker()
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(datePicker);
            panel.Children.Add(timePicker);
            Content = panel;
        }

        /// <summary>
        /// Null while no date is picked; the time of day comes from the time picker.
        /// </summary>
        public DateTime? Value
        {
            get
            {
                if (!datePicker.SelectedDate.HasValue)
                {
                    return null;
                }
                return datePicker.SelectedDate.Value.Date + timePicker.Value.Value.TimeOfDay;
            }
            set
            {
                datePicker.SelectedDate = value.HasValue ? value.Value.Date : (DateTime?)null;
                timePicker.Value = value;
            }
        }
    }
}
