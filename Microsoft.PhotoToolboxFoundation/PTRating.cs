/*
 * Draws five buttons in a row, each showing a filled or hollow star. Each button's Tag holds its
 * 1-based star number, and every change of Value redraws all the buttons through show.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// A rating of 0 to 5 stars; clicking a star sets the rating to it, clicking the top star of
    /// the rating clears it.
    /// </summary>
    public class PTRating : UserControl
    {
        public const int MaxStars = 5;

        private Button[] stars = new Button[MaxStars];
        private int value;
        private bool readOnly;

        public PTRating()
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            for (int i = 0; i < MaxStars; i++)
            {
                stars[i] = new Button();
                stars[i].Tag = i + 1;
                stars[i].Click += star_Click;
                panel.Children.Add(stars[i]);
            }
            Content = panel;
            show();
        }

        public int Value
        {
            get { return value; }
            set
            {
                this.value = value;
                show();
            }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        private void show()
        {
            for (int i = 0; i < MaxStars; i++)
            {
                // Stars below value are filled: with a value of 3, stars 1 to 3 are filled and
                // stars 4 and 5 stay hollow.
                stars[i].Content = i < value ? "\u2605" : "\u2606";
            }
        }

        private void star_Click(object sender, RoutedEventArgs e)
        {
            // A read-only rating ignores clicks, but code can still set Value.
            if (readOnly)
            {
                return;
            }
            int clicked = (int)((Button)sender).Tag;
            // Clicking the star that equals the current rating gives 0. With a rating of 3,
            // clicking star 3 clears it and clicking star 5 sets it to 5.
            Value = clicked == value ? 0 : clicked;
        }
    }
}
