/*
 * Carries an error title and message for an error dialog. Both are set in the constructor and, as
 * plain auto-properties, raise no change notification if replaced later.
 */
using System.ComponentModel;
using CORIOdiscover.Helpers;
using CORIOmaster.Core.Device;
using CORIOmaster.ViewModels;
using CORIOmaster.ViewModels.Commanding;

namespace CORIOdiscover.ViewModels
{
    public class ErrorDialogViewModel : CMViewModelBase, INotifyDataErrorInfo
    {
        public ErrorDialogViewModel(string error, string message)  : base()
        {
            this.Message = message;
            this.Error = error;

        }

        public string Message
        {
            get;set;
        }

        public string Error
        {
            get;set;
        }
    }

}
