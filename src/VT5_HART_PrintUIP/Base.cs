/*
 * Gives subclasses property-change notification backed by a private handler, plus the dispose
 * pattern, whose virtual Dispose(bool) does nothing here.
 */
using System;
using System.ComponentModel;

namespace VT5_HART_PrintUIP
{
    public class Base : INotifyPropertyChanged, IDisposable
    {
        private PropertyChangedEventHandler _Handler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _Handler += value; }
            remove { _Handler -= value; }
        }

        protected void OnPropertyChanged(string info)
        {
            // When nobody has subscribed, the null-conditional call raises nothing.
            _Handler?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposable)
        {
        }
    }
}
