/*
 * Numeric entry for PIN digits that resets its text to the EmptyKey placeholder at creation and
 * whenever it gains focus. It exposes a KeyPress event that the platform renderer triggers through
 * OnKeyPressed.
 */
using System;
using Android.Text;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class PinEntry : Entry
    {
        public static string EmptyKey = "\u200B";

        public PinEntry()
        {
            Keyboard = Keyboard.Numeric;
            Text = EmptyKey;

            Focused += (sender, e) =>
            {
                if (e.IsFocused)
                {
                    Text = EmptyKey;
                }
            };
        }

        public void OnKeyPressed(string key)
        {
            var isEmpty = key.IsEmpty();

            if (isEmpty)
            {
                // Both the old and new text of the event args are the key itself, so handlers
                // learn about the press but get no real text change.
                KeyPress?.Invoke(this, new TextChangedEventArgs(key, key));
            }
        }

        public event EventHandler<TextChangedEventArgs> KeyPress;
    }
}
