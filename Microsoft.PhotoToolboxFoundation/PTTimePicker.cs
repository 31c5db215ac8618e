/*
 * Edits a time of day in three fields: hours up to 23, and minutes and seconds up to 59, each with
 * minimum 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.PhotoToolboxFoundation
{
    public class PTTimePicker : PTMultiNumericUpDown
    {
        public PTTimePicker()
        {
            Fields = 3;

            int[] freshMaxValues = { 23, 59, 59 };
            MaxValues = freshMaxValues;
        }

        public DateTime? Value
        {
            // The date part is a fixed constant; only hour, minute and second carry meaning.
            get { return new DateTime(2000, 1, 1, getValue(0), getValue(1), getValue(2)); }
            set 
            {
                // Each field is set separately, so one assignment can raise up to three
                // ValueChanged events; null resets all three fields to 0.
                if (value.HasValue)
                {
                    setValue(0, value.Value.Hour);
                    setValue(1, value.Value.Minute);
                    setValue(2, value.Value.Second);
                }
                else
                {
                    setValue(0, 0);
                    setValue(1, 0);
                    setValue(2, 0);
                }
            }
        }
    }
}
