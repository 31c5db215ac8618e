/*
 * A single-field version of PTMultiNumericUpDown: Value, MinValue and MaxValue all address field 0
 * and go through the base setters, so range checks and events still apply.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.PhotoToolboxFoundation
{
    public class PTNumericUpDown : PTMultiNumericUpDown
    {
        public PTNumericUpDown() : base()
        {
            this.InitializeComponent();
            Fields = 1; //start with one component and work up from there
        }

        public int MaxValue
        {
            get { return maxValues[0]; }
            set { setMaxValue(0, value); }
        }
        public int MinValue
        {
            get { return minValues[0]; }
            set { setMinValue(0, value); }
        }
        public int Value
        {
            get { return getValue(0); }
            set { this.setValue(0, value);}
        }
    }
}
