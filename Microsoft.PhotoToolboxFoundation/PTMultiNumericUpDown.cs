/*
 * Edits a row of bounded integers, with one TextBox per field and read-only delimiter boxes
 * between them. Three parallel arrays hold each field's value, minimum and maximum. setValue is
 * the single place a value changes: it updates the box text under a flag that mutes
 * editBox_TextChanged, then raises ValueAdjusted with the difference and ValueChanged. Typing, the
 * up and down handlers, the routed commands and the array properties all route through it, so
 * out-of-range input is dropped or reverted instead of stored. Setting Fields rebuilds every box
 * and must happen before any per-index call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// Carries the signed difference, new minus old, in Adjustment and the field's position in
    /// Index; for example, 45 changed to 40 in field 1 gives -5 and 1.
    /// </summary>
    public class PTNumericUpDownAdjustmentEventArgs : EventArgs
    {
        public int Adjustment { get { return adjustment; } set { adjustment = value; } }
        public int Index { get { return index; } set { index = value; } }
        private int adjustment;
        private int index;
    }

    public partial class PTMultiNumericUpDown : UserControl 
    {
        public PTMultiNumericUpDown()
        {
            this.InitializeComponent();
            Fields = 1; //start with one component and work up from there
        }

        /// <summary>
        /// Pixel height shared by every edit box and delimiter box.
        /// </summary>
        private const int HEIGHT = 18;

        protected string delimiter = ":";
        /// <summary>
        /// theValues, minValues, maxValues and editBox hold one entry per field; the Fields setter
        /// reallocates all four together.
        /// </summary>
        protected int[] theValues = null;
        protected int[] minValues = null;
        protected int[] maxValues = null;
        protected TextBox[] editBox = null;
        /// <summary>
        /// Field that the up and down handlers act on; editBox_GotFocus sets it.
        /// </summary>
        protected int currentEditIndx = 0;
        /// <summary>
        /// True only while setValue writes a box's text, so the TextChanged handler does not parse
        /// that write back in.
        /// </summary>
        private bool avoidUxRecursionMadness = false;

        public static DependencyProperty CellWidthProperty;

        static PTMultiNumericUpDown()
        {
            FrameworkPropertyMetadata propertyMetadata = new FrameworkPropertyMetadata();

            // Cells default to 22 wide; AffectsMeasure re-runs layout on a change, and Inherits
            // passes the value down the element tree.
            propertyMetadata.DefaultValue = 22;
            propertyMetadata.AffectsMeasure = true;
            propertyMetadata.Inherits = true;
            propertyMetadata.PropertyChangedCallback += new PropertyChangedCallback(onCellWidthPropertyChanged);

            // validateCellWidthSize accepts every value, so only the int type check applies.
            CellWidthProperty = DependencyProperty.Register("CellWidth", typeof(int), typeof(PTMultiNumericUpDown), propertyMetadata,
                                                      new ValidateValueCallback(validateCellWidthSize));
        }

        private static bool validateCellWidthSize(Object obj)
        {
            return true;
        }

        private static void onCellWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PTMultiNumericUpDown control = (PTMultiNumericUpDown)obj;
            // By the time this callback runs, CellWidth already returns the new value.
            control.changeCellWidths(control.CellWidth);
        }

        public int CellWidth
        {
            get { return (int)GetValue(CellWidthProperty); }
            set { SetValue(CellWidthProperty, value); }
        }

        protected void changeCellWidths(int newWidth)
        {
            // Guards the case before Fields has run; after that, editBox has the same length as
            // theValues.
            if (theValues != null)
            {
                for (int i = 0; i < theValues.Length; ++i)
                {
                    editBox[i].Width = newWidth;
                }
            }
        }

        /// <summary>
        /// Appends the box to textPanel, so the order of calls sets the on-screen order of fields
        /// and delimiters.
        /// </summary>
        private void createEditBox(int i)
        {
            editBox[i] = new TextBox();
            SolidColorBrush myBrush = new SolidColorBrush();

            myBrush.Color = Color.FromArgb(255, 68, 68, 68); 

            editBox[i].Height = PTMultiNumericUpDown.HEIGHT;
            // Reads CellWidth here so new boxes match the current width; later changes go through
            // changeCellWidths.
            editBox[i].Width = CellWidth;
            editBox[i].TextAlignment = TextAlignment.Right;
            editBox[i].Foreground = System.Windows.Media.Brushes.White;
            editBox[i].Background = myBrush;
            editBox[i].BorderThickness = new Thickness(0);
            editBox[i].TextChanged += new TextChangedEventHandler(editBox_TextChanged);
            editBox[i].GotFocus += new RoutedEventHandler(editBox_GotFocus);
            editBox[i].PreviewKeyDown += new KeyEventHandler(editBox_PreviewKeyDown);
            textPanel.Children.Add(editBox[i]);
        }

        public int Fields
        {
            get { return theValues.Length; }
            set 
            {
                // Requires a value of at least 1, because the last box is created at index value -
                // 1.
                int[] newValues = new int[value];
                int[] newMinValues = new int[value];
                int[] newMaxValues = new int[value];

                //initialize the mins and maxs and values to the defaults
                for(int i = 0; i < value; ++i)
                {
                    newValues[i] = 0;
                    newMinValues[i] = 0;
                    newMaxValues[i] = 99;
                }

                //copy over the old values
                if (theValues != null)
                {//figure out how much to copy
                    // Shrinking keeps the leading fields, and growing adds fields at 0 with range
                    // 0 to 99: {5, 7, 9} becomes {5, 7} with 2 fields or {5, 7, 9, 0} with 4.
                    int howMuchToCopy = Math.Min(value, theValues.Length);

                    for (int i = 0; i < howMuchToCopy; ++i)
                    {
                        newValues[i] = theValues[i];
                        newMinValues[i] = minValues[i];
                        newMaxValues[i] = maxValues[i];
                    }
                }

                //store the new values away
                theValues = newValues;
                minValues = newMinValues;
                maxValues = newMaxValues;
                // The buttons' field must stay within the new count.
                currentEditIndx = Math.Min(currentEditIndx, value - 1);

                //build the appropriate number of edit boxes
                this.editBox = new TextBox[value];

                //create a TextBox for each year, month, day, hour, 
                //minute, second that we need in our datetime value
                textPanel.Children.Clear();

                SolidColorBrush myBrush1 = new SolidColorBrush();
                SolidColorBrush labelBackgroundBrush = new SolidColorBrush();

                myBrush1.Color = Color.FromArgb(255, 68, 68, 68);   
                labelBackgroundBrush.Color = Color.FromArgb(255, 136, 136, 136);

                // The scroll viewer must be named PART_ContentHost, the part a TextBoxBase
                // template uses to host its text, and the border is named Bd so the trigger below
                // can target it.
                FrameworkElementFactory scrollviewFactory = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
                FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border), "Bd");

                borderFactory.SetValue(Border.BackgroundProperty, labelBackgroundBrush);
                borderFactory.AppendChild(scrollviewFactory);

                // While the control is disabled, the trigger swaps the border background from
                // labelBackgroundBrush to myBrush1; one template instance is shared by all the
                // boxes.
                Trigger t = new Trigger();
                t.Property = IsEnabledProperty;
                t.Value = false;
                t.Setters.Add(new Setter(Border.BackgroundProperty, myBrush1, "Bd"));

                ControlTemplate cntrlTemplate = new ControlTemplate(typeof(TextBoxBase));
                cntrlTemplate.VisualTree = borderFactory;
                cntrlTemplate.Triggers.Add(t);

                // Adds value - 1 pairs of edit box and delimiter, then the last box alone: 3
                // fields yield box, delimiter, box, delimiter, box.
                for (int indx = 0; indx < (value - 1); indx++)
                {
                    this.createEditBox(indx); 
                    editBox[indx].Template = cntrlTemplate;
                    TextBox tb = new TextBox();
                    tb.Text = delimiter;
                    tb.Height = PTMultiNumericUpDown.HEIGHT;
                    tb.Width = 8;
                    tb.Foreground = System.Windows.Media.Brushes.White; 
                    tb.Background = labelBackgroundBrush;
                    tb.TextAlignment = TextAlignment.Center;
                    tb.IsReadOnly = true;
                    tb.Template = cntrlTemplate;
                    textPanel.Children.Add(tb);
                }
                createEditBox(value - 1);
                editBox[value - 1].Template = cntrlTemplate;
                // Writes every value into its new box without the recursion flag, so
                // editBox_TextChanged reads each text back, finds it equal to the stored value and
                // changes nothing.
                this.updateTextBlocks();
            }
        }

        /// <summary>
        /// The getter hands out the live array, so writing into it skips the clamping in
        /// setMaxValue. The setter needs at least Fields entries and ignores any extra ones.
        /// </summary>
        public int[] MaxValues
        {
            get { return this.maxValues; }
            set 
            {
                for (int i = 0; i < this.theValues.Length; ++i)
                {
                    this.setMaxValue(i, value[i]);
                }
            }
        }

        /// <summary>
        /// Lowering the maximum below the current value pulls the value down to it through
        /// setValue, which raises both events; if the new maximum is also below the minimum,
        /// setValue rejects it and the value stays.
        /// </summary>
        public void setMaxValue(int index, int value)
        {
            this.maxValues[index] = value;

            if (this.maxValues[index] < this.theValues[index])
            {
                this.setValue(index, this.maxValues[index]);
            }
        }

        public int getMaxValue(int index)
        {
            return this.maxValues[index];
        }

        public int getMinValue(int index)
        {
            return this.minValues[index];
        }

        /// <summary>
        /// Mirrors setMaxValue: a minimum above the current value raises the value to it, so a
        /// value of 3 with a new minimum of 10 becomes 10.
        /// </summary>
        public void setMinValue(int index, int value)
        {
            this.minValues[index] = value;

            if (this.minValues[index] > this.theValues[index])
            {
                this.setValue(index, this.minValues[index]);
            }
        }

        public int[] MinValues
        {
            get { return this.minValues; }
            set 
            {
                for (int i = 0; i < this.theValues.Length; ++i)
                {
                    this.setMinValue(i, value[i]);
                }
            }
        }

        /// <summary>
        /// Applies each entry through setValue, so entries equal to the current value or outside a
        /// field's range are skipped without error.
        /// </summary>
        public int[] Values
        {
            get { return this.theValues; }
            set 
            {
                for (int i = 0; i < this.theValues.Length; ++i)
                {
                    this.setValue(i, value[i]);
                }
            }
        }

       /// <summary>
       /// Silently ignores a value equal to the current one or outside [min, max]. Example with
       /// range 0 to 59 and current value 30: setValue(i, 45) stores 45, shows "45", raises
       /// ValueAdjusted with 15 and i, then raises ValueChanged.
       /// </summary>
       public void setValue(int index, int value)
        {
            if (value != theValues[index] && minValues[index] <= value && value <= maxValues[index])
            {
                int deltaValue = value - theValues[index];
                
                // The value is stored before the text is written and before the events fire, so
                // both see the new value.
                this.avoidUxRecursionMadness = true;
                theValues[index] = value;
                updateTextBlock(index);
                this.avoidUxRecursionMadness = false;

                if (deltaValue != 0)
                {
                    PTNumericUpDownAdjustmentEventArgs valueAdjustedArgs = new PTNumericUpDownAdjustmentEventArgs();

                    valueAdjustedArgs.Adjustment = deltaValue;
                    valueAdjustedArgs.Index = index;
                    this.OnValueAdjusted(valueAdjustedArgs);
                }

                this.OnValueChanged(EventArgs.Empty);
            }//end of if we are changing the value
        }//end of method setValue

        public int getValue(int index)
        {
            return theValues[index];
        }

        public event EventHandler<EventArgs> ValueChanged;
        protected virtual void OnValueChanged(EventArgs args)
        {
            // Copying the delegate to a local means a handler removed on another thread cannot
            // leave a null between the check and the call.
            EventHandler<EventArgs> handler = this.ValueChanged;
            if (handler != null)
                handler(this, args);
        }

        public event EventHandler<PTNumericUpDownAdjustmentEventArgs> ValueAdjusted;
        protected virtual void OnValueAdjusted(PTNumericUpDownAdjustmentEventArgs args)
        {
            EventHandler<PTNumericUpDownAdjustmentEventArgs> handler = this.ValueAdjusted;
            if (handler != null)
                handler(this, args);
        }

        private void editBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Records which field the up and down handlers and the arrow keys treat as current.
            currentEditIndx = findEditBox((TextBox)sender);
        }

        private void border_previewButtonDown(object sender, MouseEventArgs mea)
        {
            // Leaves the mouse event unhandled so it keeps routing, and returns focus to the
            // current field.
            mea.Handled = false;
            editBox[this.currentEditIndx].Focus();
        }

        private void editBox_TextChanged(object sender, EventArgs ea)
        {
            if (!this.avoidUxRecursionMadness)
            {
                int newValue = 0;
                int index;

                for (index = 0; index < theValues.Length; ++index)
                {
                    if (editBox[index] == (TextBox)sender)
                    {
                        break;
                    }
                }
                string editString = editBox[index].Text;

                // An emptied box stores 0; if 0 is already stored or is outside the range,
                // setValue changes nothing and the box stays empty.
                if (string.IsNullOrEmpty(editString))
                {
                    setValue(index, 0);
                    return;
                }

                // Text that is not an integer, or is out of range, falls through to the reset
                // below: with maximum 59, typing 75 brings back the stored value. That reset
                // re-enters this handler, which parses the stored value and changes nothing.
                if (int.TryParse(editString, out newValue))
                {//it is in fact an integer
                    if (newValue >= this.minValues[index] && newValue <= this.maxValues[index])
                    {
                        setValue(index, newValue);
                        return;
                    }
                }

                //invalid value, reset the edit box to show that.
                this.editBox[index].Text = this.theValues[index].ToString();
            }//end of if not in recursion
        }

        /// <summary>
        /// Steps the current field up by one and stops at the maximum instead of wrapping: 59 with
        /// maximum 59 stays 59.
        /// </summary>
        private void upButton_Click(object sender, EventArgs e)
        {
            int currentValue = getValue(currentEditIndx);

            if (currentValue < maxValues[currentEditIndx])
            {
                setValue(currentEditIndx, currentValue + 1);
            }
        }

        /// <summary>
        /// Steps down by one and stops at the minimum.
        /// </summary>
        private void downButton_Click(object sender, EventArgs e)
        {
            int currentValue = getValue(currentEditIndx);

            if (currentValue > minValues[currentEditIndx])
            {
                setValue(currentEditIndx, currentValue - 1);
            }
        }

        /// <summary>
        /// Arrow keys cross field boundaries. Right with the caret or selection reaching the end
        /// moves to the start of the next field. Left with the caret at the start and nothing
        /// selected moves to the end of the previous one. Marking the key handled stops the TextBox
        /// from moving its own caret as well. The bounds checks use currentEditIndx, which
        /// editBox_GotFocus sets to the focused box.
        /// </summary>
        private void editBox_PreviewKeyDown(object sender, KeyEventArgs kea)
        {
            int sendingEditIndx = this.findEditBox((TextBox)sender);

            if (kea.Key == Key.Right && currentEditIndx < (theValues.Length - 1))
            {
                if (this.editBox[sendingEditIndx].SelectionStart + this.editBox[sendingEditIndx].SelectionLength == this.editBox[sendingEditIndx].Text.Length)
                {
                    //there is no text after the cursor, so jump to the next field
                    editBox[sendingEditIndx + 1].Focus();
                    editBox[sendingEditIndx + 1].SelectionStart = 0;
                    editBox[sendingEditIndx + 1].SelectionLength = 0;
                    kea.Handled = true;
                }
            }
            else if (kea.Key == Key.Left && currentEditIndx > 0)
            {
                if (this.editBox[sendingEditIndx].SelectionStart == 0 && this.editBox[sendingEditIndx].SelectionLength == 0)
                {
                    //there is no text before the cursor, so jump to the previous field
                    editBox[sendingEditIndx - 1].Focus();
                    editBox[sendingEditIndx - 1].SelectionStart = editBox[sendingEditIndx -1].Text.Length;
                    editBox[sendingEditIndx - 1].SelectionLength = 0;
                    kea.Handled = true;
                }
            }
        }

        /// <summary>
        /// Static routed-command handlers: the sender is the control, and the button handlers
        /// ignore the null arguments passed here.
        /// </summary>
        private static void increaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            PTMultiNumericUpDown upDown = sender as PTMultiNumericUpDown;

            if (upDown != null)
            {
                upDown.upButton_Click(null, null);
            }
        }

        private static void decreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            PTMultiNumericUpDown upDown = sender as PTMultiNumericUpDown;

            if (upDown != null)
            {
                upDown.downButton_Click(null, null);
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so a disabled button keeps its layout space and the row
        /// does not shift.
        /// </summary>
        private void repeatButtonEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RepeatButton sendingButton = sender as RepeatButton;

            if (sendingButton.IsEnabled)
            {
                sendingButton.Visibility = Visibility.Visible;
            }
            else
            {
                sendingButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Linear search by reference; returns -1 when the box does not belong to this control.
        /// </summary>
        private int findEditBox(TextBox newEdit)
        {
            for (int indx = 0; indx < theValues.Length; ++indx)
            {
                if (editBox[indx] == newEdit)
                {
                    return indx;
                }
            }
            //this should never happen
            return -1;
        }

        /// <summary>
        /// Either branch writes the plain decimal value, with no zero padding: 5 shows as "5".
        /// </summary>
        private void updateTextBlock(int index)
        {
            int value = getValue(index);
            if (index > 0 && value < 10)
            {
                editBox[index].Text = getValue(index).ToString();
            }
            else
            {
                editBox[index].Text = getValue(index).ToString();
            }
        }

        private void updateTextBlocks()
        {
            for (int i = 0; i < theValues.Length; ++i)
            {
                this.updateTextBlock(i);
            }
        }
    }
}
