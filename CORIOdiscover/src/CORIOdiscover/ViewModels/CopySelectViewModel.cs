/*
 * Offers the device's custom resolutions as slots that the resolution named by copyfrom can be
 * copied into. The constructor fills the list with display strings and selects the first one.
 * Choosing an entry through CopytoResolution parses its slot number into the index field and into
 * the button caption. strCopyfrom and strCopyButton supply the prompt and the button text for the
 * view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CORIOdiscover.Helpers;
using CORIOmaster.Core.Device;
using CORIOmaster.ViewModels;
using CORIOmaster.ViewModels.Commanding;

namespace CORIOdiscover.ViewModels
{
    public class CopySelectViewModel : CMViewModelBase, INotifyDataErrorInfo
    {
        public ObservableCollection<string> customResolution
        {get
            {
                return _customResolution;
                
            }
        }
        public CopySelectViewModel(CORIODeviceInfo deviceInfo, string copyfrom) : base()
        {
            _deviceInfo = deviceInfo;
            _copyfrom = copyfrom;

            // Each entry is the slot number and the name joined by three spaces, which the
            // CopytoResolution setter splits on.
            foreach (Resolution res in _deviceInfo.Resolutions.Where(r=> r.IsCustomResolution))
            {
                _customResolution.Add(res.Number.ToString() + "   " + res.Name);
            }

            // The first slot is selected through the setter, so the index and the button text
            // follow it. With no custom resolutions nothing is selected.
            if (_customResolution.Count > 0)
                CopytoResolution = _customResolution[0];
        }

        private string _copytoResolution;

        public string CopytoResolution
        {
            get 
            {
                return _copytoResolution;
                
            }
            set 
            {
                _copytoResolution = value;
                // For "17   Custom A", the text before the three spaces parses to 17 and the
                // button reads "Copy To Slot 17". Text that doesn't parse sets the index to 0. The
                // field is written directly, so no CopytoIndex notification is raised.
                int.TryParse(value.Split(new string[] { "   " }, StringSplitOptions.None)[0], out _copytoIndex);
                strCopyButton = _copytoIndex.ToString();
                OnPropertyChanged(nameof(CopytoResolution));
            }
        }
        private string _copyfrom;

        private ObservableCollection<string> _customResolution = new ObservableCollection<string>();


        /// <summary>
        /// 1000 matches the default button text and is replaced when a slot is selected.
        /// </summary>
        private int _copytoIndex = 1000;
        public int CopytoIndex
        {
            get
            {
                return _copytoIndex;

            }
            set
            {
                _copytoIndex = value;
                OnPropertyChanged(nameof(CopytoIndex));
            }
        }



        public string strCopyfrom
        {
            get
            {
                return "Please select the slot you want to copy " + _copyfrom + " to:" ;
            }
            
        }

        /// <summary>
        /// Holds only the slot number; the getter adds the "Copy To Slot " prefix.
        /// </summary>
        private string _strCopyButton = "1000";

        public string strCopyButton
        {
            get
            {
                return "Copy To Slot " + _strCopyButton;

            }
            set
            {
                _strCopyButton = value;
                OnPropertyChanged(nameof(strCopyButton));
            }

        }

        protected CORIODeviceInfo _deviceInfo;
    }

}
