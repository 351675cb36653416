// Replacement for the Android.Text, Android.Views, Android.Widget, Android.Content and
// Android.Runtime types of Xamarin.Android that the app names, which exist only on a phone. This is
// a stand-in written from the app's calls in PinEntry and PinEntryRenderer: an EditText that takes
// keys through DispatchKeyEvent, as the keyboard would deliver them, and raises KeyPress.
using System;
using Android.Content;
using Android.Views;

namespace Android.Text
{
    public static class TextUtils
    {
        /// <summary>
        /// True for null or "", like Android's TextUtils.isEmpty.
        /// </summary>
        public static bool IsEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }
    }
}

namespace Android.Views
{
    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    /// <summary>
    /// Key codes with Android's numbers: the digits, the letters and delete.
    /// </summary>
    public enum Keycode
    {
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11,
        Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, G = 35, H = 36, I = 37, J = 38, K = 39, L = 40, M = 41,
        N = 42, O = 43, P = 44, Q = 45, R = 46, S = 47, T = 48, U = 49, V = 50, W = 51, X = 52, Y = 53, Z = 54,
        Del = 67
    }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public class View
    {
        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }
    }
}

namespace Android.Widget
{
    public class EditText : View
    {
        public EditText(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public event EventHandler<KeyEventArgs> KeyPress;

        /// <summary>
        /// Delivers a key as the keyboard would: KeyPress handlers see it with Handled set to
        /// true and may clear it. Returns Handled, or false when nobody listens.
        /// </summary>
        public bool DispatchKeyEvent(KeyEvent e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            var handler = KeyPress;
            if (handler == null)
            {
                return false;
            }

            var args = new KeyEventArgs(true, e.KeyCode, e);
            handler(this, args);
            return args.Handled;
        }
    }
}

namespace Android.Content
{
    /// <summary>
    /// What a view is created in; the stand-in keeps no state.
    /// </summary>
    public class Context
    {
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// Keeps a member from being trimmed on a phone; here it only gives the namespace a type so
    /// `using Android.Runtime;` compiles.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
