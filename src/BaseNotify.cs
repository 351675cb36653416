using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaltaRo.Shared
{
    /// <summary>
    /// Base of entities and view models. Every setter goes through the SetProperty extension in
    /// System/ComponentModel/BaseNotify.cs, so it always raises PropertyChanged.
    /// </summary>
    public class BaseNotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetPropertyChanged<T>(ref T currentValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            return PropertyChanged.SetProperty(this, ref currentValue, newValue, propertyName);
        }

        public void SetPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
