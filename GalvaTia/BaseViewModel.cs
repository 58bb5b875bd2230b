/*
 * Gives view models change notification and a per-instance store keyed by property name, so a
 * property can read with GetTempValue and write with SetTempValue without a backing field of its
 * own. The caller's member name is filled in automatically, and PropertyChanged fires only when a
 * stored value really changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GalvaTia
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        Dictionary<string, object> _properties = new Dictionary<string, object>();

        protected void SetTempValue<T>(T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!_properties.ContainsKey(propertyName))
            {
                // Seeding default(T) makes the equality check below compare against the default,
                // so a first set of an int to 0 raises no PropertyChanged.
                _properties.Add(propertyName, default(T));
            }

            var v = GetTempValue<T>(propertyName);
            if (!EqualityComparer<T>.Default.Equals(v, value))
            {
                _properties[propertyName] = value;
                OnPropertyChanged(propertyName);
            }
        }

        protected T GetTempValue<T>([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!_properties.ContainsKey(propertyName))
            {
                return default(T);
            }

            return (T)_properties[propertyName];
        }
    }
}
