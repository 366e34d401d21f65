/*
 * Two view models edit a shared Resolution through the VESA CVT timing formula. One handles the
 * reduced-blanking variant, with a version choice and a 1000/1001 frequency factor; the other
 * handles standard blanking. Each public setter stores its field, calls the base ApplyTiming, then
 * raises property-change notifications. OnApplyTiming builds a CVTTimingFormula from the current
 * fields, turns it into a modeline and copies that into the Resolution through Update. OnSwitchTo
 * works the other way: it seeds the fields from the Resolution without using the setters, then
 * rebuilds the modeline once.
 */
using System;
using CORIOmaster.Core.Device;

namespace CORIOdiscover.ViewModels
{
    /// <summary>
    /// Reduced-blanking editor. Beyond the standard editor's fields, it tracks the blanking version
    /// and a Factor of 1000 or 1001.
    /// </summary>
    public class CVTReducedBlankingTimingViewModel : TimingViewModel
    {
        private int _horizontalPixels;
        private int _verticalLines;
        private double _verticalFrequency;
        private string _aspect;
        private ScanTypes _scanType = ScanTypes.Progressive;
        /// <summary>
        /// New instances start at RB2, the only version for which
        /// CalculateFactorFromVerticalFrequency can choose 1001.
        /// </summary>
        private ReducedBlankingVersions _reducedBlankingVersion = ReducedBlankingVersions.RB2;
        /// <summary>
        /// Holds 1000 or 1001 once set; 1001 turns on the formula's seventh argument. It stays 0
        /// until OnSwitchTo, the Factor setter or an RB1 OnApplyTiming sets it, and 0 counts as not
        /// 1001.
        /// </summary>
        private int _factor;

        public int HorizontalPixels
        {
            get { return _horizontalPixels; }
            set
            {
                _horizontalPixels = value;
                ApplyTiming();
                OnPropertyChanged("HorizontalPixels");
                OnPropertyChanged("Aspect");
            }
        }

        public int VerticalLines
        {
            get { return _verticalLines; }
            set
            {
                _verticalLines = value;
                ApplyTiming();
                OnPropertyChanged("VerticalLines");
                OnPropertyChanged("Aspect");
            }
        }

        public double VerticalFrequency
        {
            get { return _verticalFrequency; }
            set
            {
                _verticalFrequency = value;
                ApplyTiming();
                OnPropertyChanged("VerticalFrequency");
            }
        }

        public string Aspect
        {
            get { return _aspect; }
            set
            {
                _aspect = value;
                ApplyTiming();
                OnPropertyChanged("Aspect");
            }
        }

        public ScanTypes ScanType
        {
            get { return _scanType; }
            set
            {
                _scanType = value;
                ApplyTiming();
                OnPropertyChanged("ScanType");
            }
        }

        public string ScanTypeDisplay
        {
            get
            {
                // Any scan type other than Progressive shows the Interlaced display text.
                return ScanType == ScanTypes.Progressive ? ScanTypesDisplay.Progressive.ToString() : ScanTypesDisplay.Interlaced.ToString();
            }
            set
            {
                // Text that matches neither display name is ignored, so ScanType keeps its current
                // value.
                if (value == ScanTypesDisplay.Progressive.ToString())
                    ScanType = ScanTypes.Progressive;
                else if (value == ScanTypesDisplay.Interlaced.ToString())
                    ScanType = ScanTypes.Interlaced;
            }
        }

        public ReducedBlankingVersions ReducedBlankingVersion
        {
            get { return _reducedBlankingVersion; }
            set
            {
                _reducedBlankingVersion = value;
                ApplyTiming();
                // Factor is announced as well, because OnApplyTiming forces it to 1000 whenever
                // the version is RB1.
                OnPropertyChanged("Factor");
                OnPropertyChanged("ReducedBlankingVersion");
            }
        }

        public int Factor
        {
            get { return _factor; }
            set
            {
                _factor = value;
                ApplyTiming();
                OnPropertyChanged("Factor");
            }
        }

        public CVTReducedBlankingTimingViewModel(Resolution r) : base(r, "CVT v1.2 Reduced Blanking (VESA Coordinated Video Timing)")
        {
            this.EditableProperties = EditableProperty.Name;
        }

        protected override void OnApplyTiming()
        {
            // Writes the field directly, so no Factor notification comes from here. Under RB1, any
            // 1001 chosen earlier is discarded.
            _factor = (ReducedBlankingVersion == ReducedBlankingVersions.RB1) ? 1000 : Factor;
            // Unlike the standard editor, this passes true as the fifth argument, plus flags for
            // RB2 and for a factor of 1001.
            Resolution modeline = new CVTTimingFormula(HorizontalPixels, VerticalLines, VerticalFrequency, false, true, ReducedBlankingVersion == ReducedBlankingVersions.RB2, Factor == 1001, ScanType).ToModeline();
            this.Resolution.Update(modeline, 0);
        }

        protected override void OnSwitchTo()
        {
            // Fields are assigned directly rather than through the setters, so ApplyTiming is not
            // called once per field; the timing is rebuilt a single time below.
            _horizontalPixels = Resolution.HActive;
            _verticalLines = Resolution.VActive;
            // Rounded to a whole number, so 59.94 becomes 60. OnApplyTiming feeds this rounded
            // value to the formula.
            _verticalFrequency = Math.Round(Resolution.VerticalFrequency);
            _scanType = Resolution.ScanType;
            _aspect = Resolution.Aspect;

            // Must come after the frequency assignment, because the factor check reads
            // VerticalFrequency.
            _factor = CalculateFactorFromVerticalFrequency();

            OnApplyTiming();

            OnPropertyChanged("OnSwitchTo");
        }

        /// <summary>
        /// Picks 1001 when the Resolution's rate looks like a whole rate divided by 1.001,
        /// otherwise 1000.
        /// </summary>
        private int CalculateFactorFromVerticalFrequency()
        {
            int factor = 1000;
            // Under RB1, or when the rate rounds to 0, the result stays 1000.
            if (ReducedBlankingVersion == ReducedBlankingVersions.RB2 && VerticalFrequency != 0)
            {
                // Compares the rounded rate divided by 1.001 with the actual unrounded Resolution
                // rate, both at two decimals. For 59.94: 60 / 1.001 = 59.94006, which rounds to
                // 59.94, so they match and the result is 1001. For exactly 60.00 the left side is
                // 59.94, so they differ and the result is 1000.
                factor = (Math.Round((Math.Round(Resolution.VerticalFrequency) / 1.001), 2) == Math.Round(Resolution.VerticalFrequency, 2)) ? 1001 : 1000;
            }
            return factor;
        }
    }

    /// <summary>
    /// Standard-blanking editor with the same fields and flow, minus the version and factor.
    /// </summary>
    public class CVTStandardTimingViewModel : TimingViewModel
    {
        private int _horizontalPixels;
        private int _verticalLines;
        private double _verticalFrequency;
        private string _aspect;
        private ScanTypes _scanType = ScanTypes.Progressive;

        public int HorizontalPixels
        {
            get { return _horizontalPixels; }
            set
            {
                _horizontalPixels = value;
                ApplyTiming();
                OnPropertyChanged("HorizontalPixels");
            }
        }

        public int VerticalLines
        {
            get { return _verticalLines; }
            set
            {
                _verticalLines = value;
                ApplyTiming();
                OnPropertyChanged("VerticalLines");
            }
        }
        
        public double VerticalFrequency
        {
            get { return _verticalFrequency; }
            set
            {
                _verticalFrequency = value;
                ApplyTiming();
                OnPropertyChanged("VerticalFrequency");
            }
        }

        public string Aspect
        {
            get { return _aspect; }
            set
            {
                _aspect = value;
                ApplyTiming();
                OnPropertyChanged("Aspect");
            }
        }

        public ScanTypes ScanType
        {
            get { return _scanType; }
            set
            {
                _scanType = value;
                ApplyTiming();
                OnPropertyChanged("ScanType");
            }
        }

        public string ScanTypeDisplay
        {
            get
            {
                return ScanType == ScanTypes.Progressive ? ScanTypesDisplay.Progressive.ToString() : ScanTypesDisplay.Interlaced.ToString();
            }
            set
            {
                if (value == ScanTypesDisplay.Progressive.ToString())
                    ScanType = ScanTypes.Progressive;
                else if (value == ScanTypesDisplay.Interlaced.ToString())
                    ScanType = ScanTypes.Interlaced;
            }
        }

        public CVTStandardTimingViewModel(Resolution r) : base(r, "CVT v1.2 Standard (VESA Coordinated Video Timing)")
        {
            this.EditableProperties = EditableProperty.Name;
        }

        protected override void OnApplyTiming()
        {
            // All four flags are false, so neither the reduced-blanking options nor the 1001
            // adjustment apply.
            Resolution modeline = new CVTTimingFormula(HorizontalPixels, VerticalLines, VerticalFrequency, false, false, false, false, ScanType).ToModeline();
            this.Resolution.Update(modeline, 0);
        }

        protected override void OnSwitchTo()
        {
            _horizontalPixels = Resolution.HActive;
            _verticalLines = Resolution.VActive;
            // Rounded to a whole number, as in the reduced variant, before the timing is rebuilt
            // from these fields.
            _verticalFrequency = Math.Round(Resolution.VerticalFrequency, 0);
            _scanType = Resolution.ScanType;
            _aspect = Resolution.Aspect;

            OnApplyTiming();

            OnPropertyChanged("OnSwitchTo");
        }
    }
}
