/*
 * Lets XAML mark any TextBox as numeric through an attached property: turning it on hooks three
 * preview handlers that block characters other than ASCII digits, block the space key, and select
 * all text when Tab is released over the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OneCommander
{
    public class TextBoxHelpers : DependencyObject
    {
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.RegisterAttached("IsNumeric", typeof(bool), typeof(TextBoxHelpers), new PropertyMetadata(false, (d, args) =>
            {
                if (d is not TextBox textBox) return;

                // Old handlers are removed before new ones are added, so a change from true to
                // false unhooks cleanly and one box never gets the same handlers twice.
                if ((bool)args.OldValue)
                {
                    textBox.PreviewTextInput -= OnPreviewTextInput;
                    textBox.PreviewKeyDown -= OnPreviewKeyDown;
                    textBox.PreviewKeyUp -= OnPreviewKeyUp;
                }

                if ((bool)args.NewValue)
                {
                    textBox.PreviewTextInput += OnPreviewTextInput;
                    textBox.PreviewKeyDown += OnPreviewKeyDown;
                    textBox.PreviewKeyUp += OnPreviewKeyUp;
                }
            }));

        public static bool GetIsNumeric(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsNumericProperty);
        }

        public static void SetIsNumeric(DependencyObject obj, bool value)
        {
            obj.SetValue(IsNumericProperty, value);
        }

        private static void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Tab's key-up reaches the box that has just taken focus, so tabbing into the field
            // selects its contents, ready to be typed over.
            if (e.Key == Key.Tab)
            {
                ((TextBox)sender)?.SelectAll();
            }
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because a TextBox does not raise PreviewTextInput for it.
            e.Handled = e.Key == Key.Space;
        }

        private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var text = e.Text[0];
            // Only 0 to 9 pass; other Unicode digits and numeric characters would not parse later.
            e.Handled = text < '0' || text > '9';
        }
    }
}
