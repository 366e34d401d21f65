using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using CORIOmaster.Core.Messaging;

namespace CORIOmaster.Core.Device
{
    /// <summary>
    /// One entry of a device's resolution table: a complete video timing. The pixel clock is held
    /// in MHz; the device reads and writes it in Hz. A timing whose active size or pixel clock is
    /// not positive is in error.
    /// </summary>
    public class Resolution : Model, INotifyDataErrorInfo
    {
        public const string EmptyName = "Empty";

        private static readonly string[] CheckedProperties = { nameof(HActive), nameof(VActive), nameof(PixelClock) };

        private int _number;
        private string _name = "";
        private decimal _pixelClock;
        private int _hActive;
        private int _vActive;
        private int _horizontalFrontPorch;
        private int _horizontalBackPorch;
        private int _horizontalSyncPulse;
        private int _verticalFrontPorch;
        private int _verticalBackPorch;
        private int _verticalSyncPulse;
        private SyncPolarity _hSyncPolarity;
        private SyncPolarity _vSyncPolarity;
        private ScanTypes _scanType;
        private VideoFormats _videoFormat;
        private int _ceaId;
        private bool _isDiv1001;
        private int _factor = 1000;
        private string _aspect = "";
        private ResolutionAvailability _availability;
        private bool _isReadOnly;
        private bool _isSupported;

        public Resolution()
        {
        }

        public Resolution(Resolution other)
        {
            Update(other, other.Number);
            IsReadOnly = other.IsReadOnly;
        }

        /// <summary>
        /// A row of the DMT and CEA tables: the horizontal and vertical blanking each come as back
        /// porch, sync width and front porch, the clock in MHz and the factor as 1000 or 1001.
        /// </summary>
        public Resolution(string name, decimal pixelClock, int hActive, int hBackPorch, int hSyncPulse, int hFrontPorch,
            int vActive, int vBackPorch, int vSyncPulse, int vFrontPorch, SyncPolarity hSyncPolarity, SyncPolarity vSyncPolarity,
            ScanTypes scanType, int factor, int ceaId, string aspect, bool isSupported)
        {
            Name = name;
            PixelClock = pixelClock;
            HActive = hActive;
            HorizontalBackPorch = hBackPorch;
            HorizontalSyncPulse = hSyncPulse;
            HorizontalFrontPorch = hFrontPorch;
            VActive = vActive;
            VerticalBackPorch = vBackPorch;
            VerticalSyncPulse = vSyncPulse;
            VerticalFrontPorch = vFrontPorch;
            HSyncPolarity = hSyncPolarity;
            VSyncPolarity = vSyncPolarity;
            ScanType = scanType;
            Factor = factor;
            IsDiv1001 = factor == 1001;
            CEAID = ceaId;
            Aspect = aspect;
            IsSupported = isSupported;
        }

        public int Number
        {
            get => _number;
            set
            {
                if (SetProperty(ref _number, value))
                {
                    OnPropertyChanged(nameof(IsCustomResolution));
                }
            }
        }

        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public decimal PixelClock { get => _pixelClock; set => SetTiming(ref _pixelClock, value); }
        public int HActive { get => _hActive; set => SetTiming(ref _hActive, value); }
        public int VActive { get => _vActive; set => SetTiming(ref _vActive, value); }
        public int HorizontalFrontPorch { get => _horizontalFrontPorch; set => SetTiming(ref _horizontalFrontPorch, value); }
        public int HorizontalBackPorch { get => _horizontalBackPorch; set => SetTiming(ref _horizontalBackPorch, value); }
        public int HorizontalSyncPulse { get => _horizontalSyncPulse; set => SetTiming(ref _horizontalSyncPulse, value); }
        public int VerticalFrontPorch { get => _verticalFrontPorch; set => SetTiming(ref _verticalFrontPorch, value); }
        public int VerticalBackPorch { get => _verticalBackPorch; set => SetTiming(ref _verticalBackPorch, value); }
        public int VerticalSyncPulse { get => _verticalSyncPulse; set => SetTiming(ref _verticalSyncPulse, value); }
        public SyncPolarity HSyncPolarity { get => _hSyncPolarity; set => SetProperty(ref _hSyncPolarity, value); }
        public SyncPolarity VSyncPolarity { get => _vSyncPolarity; set => SetProperty(ref _vSyncPolarity, value); }

        public ScanTypes ScanType
        {
            get => _scanType;
            set
            {
                if (SetProperty(ref _scanType, value))
                {
                    OnPropertyChanged(nameof(IsInterlaced));
                }
            }
        }

        public bool IsInterlaced
        {
            get => ScanType == ScanTypes.Interlaced;
            set => ScanType = value ? ScanTypes.Interlaced : ScanTypes.Progressive;
        }

        public VideoFormats VideoFormat { get => _videoFormat; set => SetProperty(ref _videoFormat, value); }
        public int CEAID { get => _ceaId; set => SetProperty(ref _ceaId, value); }
        public bool IsDiv1001 { get => _isDiv1001; set => SetProperty(ref _isDiv1001, value); }

        /// <summary>
        /// 1001 marks a rate of 1000/1001 of the nominal one, such as 59.94 Hz; otherwise 1000.
        /// </summary>
        public int Factor { get => _factor; set => SetProperty(ref _factor, value); }

        public string Aspect { get => _aspect; set => SetProperty(ref _aspect, value); }
        public ResolutionAvailability Availability { get => _availability; set => SetProperty(ref _availability, value); }
        public bool IsReadOnly { get => _isReadOnly; set => SetProperty(ref _isReadOnly, value); }

        /// <summary>
        /// The flag of a DMT or CEA table row.
        /// </summary>
        public bool IsSupported { get => _isSupported; set => SetProperty(ref _isSupported, value); }

        /// <summary>
        /// Entries from 1000 up are the user's own; those below are fixed.
        /// </summary>
        public bool IsCustomResolution => Number >= 1000;

        /// <summary>
        /// The clock over the total pixels of a frame: for an interlaced timing, whose vertical
        /// values are given for the whole frame, this is the frame rate (30 for 1080i60).
        /// </summary>
        public double VerticalFrequency
        {
            get
            {
                double total = (double)(HActive + HorizontalFrontPorch + HorizontalBackPorch + HorizontalSyncPulse)
                    * (VActive + VerticalFrontPorch + VerticalBackPorch + VerticalSyncPulse);
                return total > 0 ? (double)PixelClock * 1000000 / total : 0;
            }
        }

        /// <summary>
        /// Copies the other's timing, name and aspect into this one; a number other than 0 becomes
        /// this entry's number.
        /// </summary>
        public void Update(Resolution other, int number)
        {
            Name = other.Name;
            PixelClock = other.PixelClock;
            HActive = other.HActive;
            VActive = other.VActive;
            HorizontalFrontPorch = other.HorizontalFrontPorch;
            HorizontalBackPorch = other.HorizontalBackPorch;
            HorizontalSyncPulse = other.HorizontalSyncPulse;
            VerticalFrontPorch = other.VerticalFrontPorch;
            VerticalBackPorch = other.VerticalBackPorch;
            VerticalSyncPulse = other.VerticalSyncPulse;
            HSyncPolarity = other.HSyncPolarity;
            VSyncPolarity = other.VSyncPolarity;
            ScanType = other.ScanType;
            VideoFormat = other.VideoFormat;
            CEAID = other.CEAID;
            IsDiv1001 = other.IsDiv1001;
            Factor = other.Factor;
            Aspect = other.Aspect;
            Availability = other.Availability;
            IsSupported = other.IsSupported;
            if (number != 0)
            {
                Number = number;
            }
        }

        /// <summary>
        /// Reads one "Resolutions.ResolutionN.Property = value" line from the device; lines of
        /// other properties, or with values that do not parse, change nothing.
        /// </summary>
        public void SetProperty(string line)
        {
            if (!CommandLanguage.TrySplitAssignment(line, out var path, out var value))
            {
                return;
            }
            path = path.Trim();
            value = value.Trim();
            var isNumber = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number);
            switch (path.Substring(path.LastIndexOf('.') + 1))
            {
                case "Name": Name = value; break;
                case "Aspect": Aspect = value; break;
                case "HSyncPolarity" when Enum.TryParse(value, true, out SyncPolarity hPolarity): HSyncPolarity = hPolarity; break;
                case "VSyncPolarity" when Enum.TryParse(value, true, out SyncPolarity vPolarity): VSyncPolarity = vPolarity; break;
                case "ScanType" when Enum.TryParse(value, true, out ScanTypes scanType): ScanType = scanType; break;
                case "PixelClock" when isNumber: PixelClock = number / 1000000M; break;
                case "HActive" when isNumber: HActive = number; break;
                case "VActive" when isNumber: VActive = number; break;
                case "HFrontPorch" when isNumber: HorizontalFrontPorch = number; break;
                case "HBackPorch" when isNumber: HorizontalBackPorch = number; break;
                case "HSyncPulse" when isNumber: HorizontalSyncPulse = number; break;
                case "VFrontPorch" when isNumber: VerticalFrontPorch = number; break;
                case "VBackPorch" when isNumber: VerticalBackPorch = number; break;
                case "VSyncPulse" when isNumber: VerticalSyncPulse = number; break;
                case "CEAID" when isNumber: CEAID = number; break;
            }
        }

        /// <summary>
        /// Names the timing by its size, scan and rate, such as 1920x1080p60 or 1920x1080i60,
        /// whose rate counts fields.
        /// </summary>
        public void ApplyAutoName()
        {
            var rate = Math.Round(IsInterlaced ? 2 * VerticalFrequency : VerticalFrequency);
            Name = string.Format(CultureInfo.InvariantCulture, "{0}x{1}{2}{3}", HActive, VActive, IsInterlaced ? "i" : "p", rate);
        }

        /// <summary>
        /// Puts a custom entry back to the empty slot that the device holds: no timing, positive
        /// polarities, progressive, 4:3.
        /// </summary>
        public void ResetCustomResolution()
        {
            Name = EmptyName;
            PixelClock = 0;
            HActive = 0;
            VActive = 0;
            HorizontalFrontPorch = 0;
            HorizontalBackPorch = 0;
            HorizontalSyncPulse = 0;
            VerticalFrontPorch = 0;
            VerticalBackPorch = 0;
            VerticalSyncPulse = 0;
            CEAID = 0;
            HSyncPolarity = SyncPolarity.Positive;
            VSyncPolarity = SyncPolarity.Positive;
            ScanType = ScanTypes.Progressive;
            Aspect = "4:3";
        }

        #region INotifyDataErrorInfo

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => CheckedProperties.Any(p => ErrorOf(p) != null);

        public string CurrentErrors => string.Join(Environment.NewLine, CheckedProperties.Select(ErrorOf).Where(e => e != null));

        /// <summary>
        /// The errors of one property, or of the whole timing for a null or empty name.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            var properties = string.IsNullOrEmpty(propertyName) ? CheckedProperties : new[] { propertyName };
            return properties.Select(ErrorOf).Where(e => e != null).ToList();
        }

        private string ErrorOf(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(HActive): return HActive > 0 ? null : "The active width must be more than 0.";
                case nameof(VActive): return VActive > 0 ? null : "The active height must be more than 0.";
                case nameof(PixelClock): return PixelClock > 0 ? null : "The pixel clock must be more than 0.";
                default: return null;
            }
        }

        #endregion

        /// <summary>
        /// Stores a timing value and announces what depends on it: the frequency and, for the
        /// checked properties, the errors.
        /// </summary>
        private void SetTiming<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (!SetProperty(ref field, value, propertyName))
            {
                return;
            }
            OnPropertyChanged(nameof(VerticalFrequency));
            if (CheckedProperties.Contains(propertyName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(CurrentErrors));
            }
        }
    }
}
