/*
 * Base class that raises PropertyChanged with the calling property's name. Set assigns a backing
 * field and raises the event only when object.Equals reports a different value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace bleModel
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged ([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (!object.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
