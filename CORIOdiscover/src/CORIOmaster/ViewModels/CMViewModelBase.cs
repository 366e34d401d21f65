/*
 * Serves as a base for view models: it raises PropertyChanged on the WPF dispatcher thread, keeps
 * validation messages for each property, and offers small registry read and write helpers.
 * Property notices raised from a worker thread are re-posted to the dispatcher. When no
 * Application exists, they and ExecuteOnUIThread actions are dropped. AddError and RemoveError
 * update the errors dictionary, then raise ErrorsChanged for that property and a HasErrors
 * property notice, so bound views re-query GetErrors and HasErrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using CORIOmaster.Core.Helpers;
using Microsoft.Win32;

namespace CORIOmaster.ViewModels
{
    public class CMViewModelBase : INotifyPropertyChanged
    {
        #region Private Members

        private const string HASERRORS = "HasErrors";
        private static bool? isInDesignMode;
        /// <summary>
        /// Maps a property name to its distinct messages; an entry exists only while its list is
        /// non-empty, which HasErrors relies on.
        /// </summary>
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        #endregion

        #region Properties

        protected Logger Logger { get; set; }

        public static bool IsDesignTime
        {
            // On the first read the cache is set to false, and that cached value is returned from
            // then on.
            get
            {
                if (!isInDesignMode.HasValue)
                {
                    isInDesignMode = false;
                }
                return isInDesignMode.Value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// With no Application the action is never run; on the UI thread it runs before this
        /// returns, otherwise it is queued with BeginInvoke and may finish later.
        /// </summary>
        protected void ExecuteOnUIThread(Action action)
        {
            if (Application.Current == null)
            { 
                return;
            }
            if (Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Any exception from the registry write is swallowed and reported only as false.
        /// </summary>
        protected bool SetRegistryValue(string key, string valueName, object value)
        {
            try
            {
                Registry.SetValue(key, valueName, value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A missing key or value gives null, which the cast passes through as null for reference
        /// types.
        /// </summary>
        protected T GetRegistryKeyValue<T>(string keyName, string valueName)
        {
            var value = Registry.GetValue(keyName, valueName, null);
            return (T)value;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one notice for each name, in the order given, through the single-name overload.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                this.OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Off the UI thread this posts itself back to the dispatcher, so handlers always run on
        /// the UI thread and the notice arrives later than the call.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (Application.Current == null)
            {
                return;
            }
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Action action = () => this.OnPropertyChanged(propertyName);
                Application.Current.Dispatcher.BeginInvoke(action);
                return;
            }

            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region INotifyDataErrorInfo Members

        /// <summary>
        /// A message already listed for the property is ignored, and no events are raised for it.
        /// </summary>
        protected void AddError(string propertyName, string error)
        {
            if (!errors.ContainsKey(propertyName))
            {
                errors[propertyName] = new List<string>();
            }

            if (!errors[propertyName].Contains(error))
            {
                errors[propertyName].Add(error);
                OnErrorsChanged(propertyName);
                OnPropertyChanged(HASERRORS);
            }
        }

        protected void RemoveError(string propertyName, string error)
        {
            if (errors.ContainsKey(propertyName) &&
                errors[propertyName].Contains(error))
            {
                errors[propertyName].Remove(error);
                // Dropping the empty list is what lets HasErrors turn false after the last message
                // goes.
                if (errors[propertyName].Count == 0)
                {
                    errors.Remove(propertyName);
                }
                OnErrorsChanged(propertyName);
                OnPropertyChanged(HASERRORS);
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void OnErrorsChanged(string propertyName)
        {
            var handler = ErrorsChanged;
            handler?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the live list for the property, or null for a null, empty or unknown name.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) ||
                !errors.ContainsKey(propertyName))
            {
                return null;
            }
            return errors[propertyName];
        }

        public bool HasErrors
        {
            get { return errors.Count > 0; }
        }
        #endregion
    }
}
