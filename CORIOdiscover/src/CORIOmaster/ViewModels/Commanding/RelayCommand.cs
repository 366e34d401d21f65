/*
 * Wraps a delegate as a WPF ICommand whose CanExecute just returns a stored flag. Setting
 * IsEnabled raises CanExecuteChanged only when the value actually changes. The non-generic form
 * routes the event to the application dispatcher when it is set from another thread; the generic
 * form raises it on the calling thread.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CORIOmaster.ViewModels.Commanding
{
    /// <summary>
    /// Classes to supply <see cref="ICommand"/> implementations for simplifying
    /// <see cref="ViewModelBase"/> code by providing delegate invocation instead of 
    /// subclassing ICommand.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action handler;
        private bool isEnabled;

        /// <summary>
        /// Commands start disabled unless enable is passed as true, so owners must set IsEnabled
        /// before the command can run.
        /// </summary>
        public RelayCommand(Action handler, bool enable = false)
        {
            this.handler = handler;
            this.isEnabled = enable;
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    // CheckAccess is true on the dispatcher's own thread, where the event can be
                    // raised directly.
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        if (CanExecuteChanged != null)
                        {
                            CanExecuteChanged(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // The null test sits inside the lambda because subscribers may change
                        // before the queued call runs.
                        Action invoker = new Action(() => { if (CanExecuteChanged != null) CanExecuteChanged(this, EventArgs.Empty); });
                        Application.Current.Dispatcher.BeginInvoke(invoker);
                    }
                }
            }
        }

        public bool CanExecute(object parameter) { return IsEnabled; }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The parameter is ignored.
        /// </summary>
        public void Execute(object parameter) { handler(); }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> handler;
        private bool isEnabled;

        public RelayCommand(Action<T> handler, bool enable = false)
        {
            this.handler = handler;
            this.isEnabled = enable;
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }
            }
        }

        public bool CanExecute(object parameter) { return IsEnabled; }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The parameter is cast to T, so a mismatched type throws InvalidCastException, and null
        /// throws when T is a value type.
        /// </summary>
        public void Execute(object parameter) { handler((T)parameter); }
    }
}
