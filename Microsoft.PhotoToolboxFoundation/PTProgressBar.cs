/*
 * Wraps a progress bar, a text label and a cancel button in one control. Text, Minimum, Maximum
 * and Value read and write the inner elements directly, and CancelRequired shows or hides the
 * button. Foreground and Background set on this control are copied onto all three inner elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.PhotoToolboxFoundation
{
    public partial class PTProgressBar : UserControl
    {
        public PTProgressBar()
        {
            this.InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Matches by property name, so only the dependency properties named Foreground and
            // Background are forwarded; the new brush is shared by all three children.
            if (e.Property.Name.CompareTo("Foreground") == 0)
            {
                progressBar.Foreground = progressLabel.Foreground = cancelButton.Foreground = (System.Windows.Media.Brush)e.NewValue;
            }
            else if (e.Property.Name.CompareTo("Background") == 0)
            {
                progressBar.Background = progressLabel.Background = cancelButton.Background = (System.Windows.Media.Brush)e.NewValue;
            }
        }

        public event EventHandler<EventArgs> TextChanged;
        protected virtual void OnTextChanged(EventArgs args)
        {
            EventHandler<EventArgs> handler = this.TextChanged;
            if (handler != null)
                handler(this, args);
        }
        public string Text
        {
            // Reads the label text directly; no separate copy is kept here.
            get { return this.progressLabel.Text; }
            set 
            { 
                this.progressLabel.Text = value;
            }
        }

        public event EventHandler<EventArgs> MinimumChanged;
        protected virtual void OnMinimumChanged(EventArgs args)
        {
            EventHandler<EventArgs> handler = this.MinimumChanged;
            if (handler != null)
                handler(this, args);
        }
        public double Minimum
        {
            get { return this.progressBar.Minimum; }
            set 
            { 
                // Stored by the inner ProgressBar, which applies its own coercion between Minimum,
                // Maximum and Value.
                this.progressBar.Minimum = value;
            }
        }

        public event EventHandler<EventArgs> MaximumChanged;
        protected virtual void OnMaximumChanged(EventArgs args)
        {
            EventHandler<EventArgs> handler = this.MaximumChanged;
            if (handler != null)
                handler(this, args);
        }
        public double Maximum
        {
            get { return this.progressBar.Maximum; }
            set 
            {
                this.progressBar.Maximum = value;
            }
        }

        public event EventHandler<EventArgs> ValueChanged;
        protected virtual void OnValueChanged(EventArgs args)
        {
            EventHandler<EventArgs> handler = this.ValueChanged;
            if (handler != null)
                handler(this, args);
        }
        public double Value
        {
            get { return this.progressBar.Value; }
            set 
            {
                // The inner ProgressBar coerces a value outside Minimum to Maximum into range, so
                // 150 with Maximum 100 shows as 100.
                this.progressBar.Value = value;
            }
        }

        public Boolean CancelRequired
        {
            // Visible counts as required; Hidden keeps the button's layout space, so the label
            // does not shift when the button appears.
            get { return cancelButton.Visibility == Visibility.Visible; }
            set 
            { 
                cancelButton.Visibility = value ? Visibility.Visible : Visibility.Hidden; 
            }
        }
    }
}
