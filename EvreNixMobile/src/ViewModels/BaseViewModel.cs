/*
 * Base for view models: change notification for bindings, busy and enabled flags, and an error
 * list that subclasses fill. A subclass overrides Validate, calls the base to clear the earlier
 * messages, then calls SetError once per problem; IsValid runs that validation and Errors joins
 * its messages, so read IsValid before Errors to get current messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EvreNix.Mobile.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isBusy;
        private bool isEnabled = true;
        private readonly List<string> errors = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return isBusy; }
            set { Set(ref isBusy, value, "IsBusy"); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // This check lets OnEnabledChanged run only on a real change, since Set notifies
                // even when the value stays the same.
                if (isEnabled != value)
                {
                    Set(ref isEnabled, value, "IsEnabled");
                    OnEnabledChanged();
                }
            }
        }

        /// <summary>
        /// Validates afresh on every read.
        /// </summary>
        public bool IsValid
        {
            get
            {
                Validate();
                // Errors keeps these same messages until the next read of IsValid.
                return errors.Count == 0;
            }
        }

        /// <summary>
        /// The messages of the last validation, one a line.
        /// </summary>
        public string Errors
        {
            get { return string.Join(Environment.NewLine, errors); }
        }

        protected virtual void OnEnabledChanged()
        {
        }

        protected virtual void Validate()
        {
            errors.Clear();
        }

        protected void SetError(string error)
        {
            errors.Add(error);
        }

        /// <summary>
        /// Sets the field and notifies on every call, changed or not.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
