/*
 * Shows a borderless-style modal message made of two caller-supplied strings in bold, separated by
 * line breaks. A close button and a close label both shut it, with hover effects on each. Clicking
 * the label also sets the static buttonOK to 1, a flag shared by all instances and not reset here.
 * After the first size change the window can no longer be resized.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PlaybackDevice
{
    /// <summary>
    /// Interaction logic for Message.xaml
    /// </summary>


    public partial class Message : Window
    {
        string Information;
        string Information1;
        int initDone;
        /// <summary>
        /// Static, so it is shared across all Message windows; only Close_label_MouseDown writes
        /// it, so once set it stays 1.
        /// </summary>
        public static int buttonOK;
        /// <summary>
        /// Captured on each mouse enter so the leave handler can restore whatever brush the button
        /// had.
        /// </summary>
        Brush originalColor;

        public Message(string Info, string Info1)
        {
            Information = Info;
            Information1 = Info1;
            initDone = 0;
            InitializeComponent();

            // Runs after InitializeComponent because textBlock1 exists only once the XAML is
            // loaded; the inlines are appended in order: first text, newline, second text, blank
            // line.
            textBlock1.TextWrapping = TextWrapping.Wrap;
            textBlock1.Inlines.Add(new Bold(new Run(Information)));
            textBlock1.Inlines.Add(new Bold(new Run("\n")));
            textBlock1.Inlines.Add(new Bold(new Run(Information1)));
            textBlock1.Inlines.Add(new Bold(new Run("\n\n")));

        }
        private void Close_button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            originalColor = Close_button.Foreground;
            Close_button.Foreground = Brushes.Black;
        }

        private void Close_button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Close_button.Foreground = originalColor;
        }
        private void Close_button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Close_label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            buttonOK = 1;
            Close();
        }
        private void Close_label_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Close_label.FontWeight = FontWeights.Bold;
            // Grows from the normal 12 to 11.5 only in weight terms; the leave handler sets size
            // and weight back.
            Close_label.FontSize = 11.5;
        }

        private void Close_label_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Close_label.FontWeight = FontWeights.Normal;
            Close_label.FontSize = 12;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first SizeChanged, from the initial layout, only sets initDone; resizing is
            // switched off from the second change onward.
            if (initDone == 1)
            {
                this.ResizeMode = ResizeMode.NoResize;

            }
            initDone = 1;
        }
    }
}
