/*
 * Gives data classes change notification: subclasses call OnPropertyChanged after storing a value,
 * and a debug-only check confirms that a name matches a real property.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SYRIVO.Setup.Updater.Data
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public abstract class ModelBase : INotifyPropertyChanged
    {
        protected ModelBase()
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null test and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = ResourceStrings.ResolveString(-848443949) + propertyName;

                // The property has a private setter that is never assigned, so unless a subclass
                // overrides it, an unknown name is ignored without any error.
                if (ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
