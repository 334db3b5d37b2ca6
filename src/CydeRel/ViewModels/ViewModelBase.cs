/*
 * Base view model that supplies property-change notification, a display name, a debug-only check
 * on property names, and a Dispose that forwards to an overridable hook.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace CydeRel.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        protected ViewModelBase() { }
        
        public virtual string DisplayName { get; protected set; }
        
        /// <summary>
        /// Calls to this method are removed entirely from builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // The TypeDescriptor lookup yields null for a name that isn't a property of the
            // runtime type.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                var msg = "Invalid property name: " + propertyName;
                // The setter is private and nothing here sets it, so it stays false unless a
                // subclass overrides the property; until then an invalid name is silently ignored.
                if (ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }
        
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when at least one handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged Members

        #region IDisposable Members
        /// <summary>
        /// Subclasses release resources by overriding OnDispose, not Dispose.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }
        #endregion // IDisposable Members

        protected virtual void OnDispose() { }
    }
}
