/*
 * Extension used by property setters: it assigns the new value, sets IsDirty on senders that
 * implement IDirty, and raises PropertyChanged. It does no equality check, so every call notifies
 * and returns true.
 */
using GaltaRo.Shared;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace System.ComponentModel
{
    public static class BaseNotify
    {
        public static bool SetProperty<T>(this PropertyChangedEventHandler handler, object sender, ref T currentValue, T newValue, [CallerMemberName] string propertyName = "")
        {
				currentValue = newValue;
                var dirty = sender as IDirty;
                if (dirty != null)
                    dirty.IsDirty = true;

                if (handler == null)
                    return true;

                handler(sender, new PropertyChangedEventArgs(propertyName));
			return true;
        }
    }
}
