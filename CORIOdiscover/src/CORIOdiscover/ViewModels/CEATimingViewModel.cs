/*
 * Presents a fixed catalogue of CEA-861-F timings as a bindable list and passes whichever row is
 * selected on to the timing being edited. The constructor fills Resolutions with 165 rows in
 * display order and quietly preselects the first one. Assigning SelectedResolution stores the row,
 * raises a change notification and then calls the inherited ApplyTiming. The OnApplyTiming
 * override hands the stored row to Resolution.Update. EditableProperties is narrowed to Name
 * alone.
 */
using System.Collections.ObjectModel;
using CORIOmaster.Core.Device;

namespace CORIOdiscover.ViewModels {
    /// <summary>
    /// Adds a catalogue and a selection to TimingViewModel and overrides its OnApplyTiming hook;
    /// the base receives the starting Resolution and the standard's label through the constructor.
    /// </summary>
    public class CEATimingViewModel : TimingViewModel {
        /// <summary>
        /// Initialized at declaration, so the list exists before the constructor body starts adding
        /// rows; C# runs field initializers ahead of the base constructor call, so it is also
        /// non-null while TimingViewModel's constructor runs.
        /// </summary>
        private ObservableCollection<Resolution> _resolutions = new ObservableCollection<Resolution>();
		/// <summary>
		/// Exposes the catalogue for binding; the ObservableCollection raises collection-change
		/// events for changes made through it, but the property itself raises no notification.
		/// </summary>
		public ObservableCollection<Resolution> Resolutions {
			get { return _resolutions; }
			set {
				// Replacing the list leaves _selectedResolution untouched, so the selection can
				// refer to a row that is not in the new collection, and nothing re-applies the
				// timing here.
				_resolutions = value;
			}
		}

        /// <summary>
        /// Null only until the last constructor line, which sets it to the first catalogue row.
        /// </summary>
        private Resolution _selectedResolution;
        public Resolution SelectedResolution {
            get { return _selectedResolution; }
            set {
                // Any row, or null, is accepted; there is no check that the value belongs to
                // Resolutions and no early return when it equals the current selection, so
                // reassigning the same row notifies and applies again.
                _selectedResolution = value;
                // The string must match the property name exactly; if SelectedResolution is
                // renamed without updating it, listeners matching on the name miss the change.
                OnPropertyChanged("SelectedResolution");


                // Runs after the field is stored and after the notification, so anything
                // ApplyTiming reaches through _selectedResolution sees the new row, and listeners
                // already know of the new selection before the timing is applied.
                ApplyTiming();
            }
        }

        /// <summary>
        /// r goes to the base unchanged along with the label string; the constructor never calls
        /// the SelectedResolution setter, so construction neither notifies nor applies a timing.
        /// </summary>
        public CEATimingViewModel(Resolution r) : base(r, "CEA-861-F (Consumer Electronics Association)") {
            // Narrows the editable set to the Name value alone, overriding any value set before
            // this line.
            EditableProperties = EditableProperty.Name;

			// Each row reads as name, a decimal, four integers headed by the width in the name,
			// four headed by the height, two polarities, scan type, 1000 or 1001, the CE number
			// from the name, an aspect string and a flag. Here 640+48+96+16=800 and
			// 480+33+2+10=525, and 25.175 million divided by 800×525 gives about 59.94, matching
			// p59.
			_resolutions.Add(new Resolution("640x480p59-CE01", 25.175M, 640,48,96,16, 480,33,2,10, SyncPolarity.NEGATIVE,SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 1, "4:3", true));
			// Same groups as the row above with 1000 in place of 1001: 25.200 million / 420,000 =
			// 60 exactly. Paired rows usually differ only in name, decimal and this 1000 or 1001
			// value; in a few pairs the flag differs too.
			_resolutions.Add(new Resolution("640x480p60-CE01"  , 25.200M, 640,48,96,16, 480,33,2,10, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 1, "4:3", true));
			// 720+60+62+16=858 and 480+30+6+9=525; 27.000 million / 450,450 ≈ 59.94. The 1001 rows
			// carry the partner's decimal times 1000/1001, rounded to three places:
			// 27.027×1000/1001 = 27.000.
			_resolutions.Add(new Resolution("720x480p59-CE02"  , 27.000M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 2, "4:3", true));
			_resolutions.Add(new Resolution("720x480p60-CE02"  , 27.027M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 2, "4:3", true));
			// CE03 repeats CE02's numbers exactly and changes only the CE number and the aspect
			// string from 4:3 to 16:9; the table has many such pairs, so the geometry alone does
			// not identify a row.
			_resolutions.Add(new Resolution("720x480p59-CE03"  , 27.000M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 3, "16:9", true));
			_resolutions.Add(new Resolution("720x480p60-CE03"  , 27.027M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 3, "16:9", true));
			// 1280+220+40+110=1650 and 720+20+5+5=750; 74.250 million / 1,237,500 = 60 for the
			// next row, and 74.176 ≈ 74.250×1000/1001 here. These 720-line rows pass POSITIVE for
			// both polarities where the 480-line rows above pass NEGATIVE.
			_resolutions.Add(new Resolution("1280x720p59-CE04" ,74.176M, 1280,220,40,110, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 4, "16:9", true));
			_resolutions.Add(new Resolution("1280x720p60-CE04" ,74.250M, 1280,220,40,110, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 4, "16:9", true));
			// Interlaced rows follow the same arithmetic but land on half the number in the name:
			// 1920+148+44+88=2200, 1080+30+10+5=1125, and 74.250 million / 2,475,000 = 30 for i60.
			_resolutions.Add(new Resolution("1920x1080i59-CE05" ,74.176M, 1920,148,44,88, 1080,30,10,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Interlaced, 1001, 5, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080i60-CE05" ,74.250M, 1920,148,44,88, 1080,30,10,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Interlaced, 1000, 5, "16:9", true));
			// 1440+114+124+38=1716 with the 525 total gives 900,900; 27.027 million / 900,900 =
			// 30, half of the i60 in the next row's name.
			_resolutions.Add(new Resolution("1440x480i59-CE06" ,27.000M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1001, 6, "4:3", true));
			_resolutions.Add(new Resolution("1440x480i60-CE06" ,27.027M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 6, "4:3", true));
			_resolutions.Add(new Resolution("1440x480i59-CE07" ,27.000M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1001, 7, "16:9", true));
			_resolutions.Add(new Resolution("1440x480i60-CE07" ,27.027M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 7, "16:9", true));
			// Same width group with a height total of 262 (240+15+3+4): 1716×262=449,592, and
			// 26.976 million / 449,592 ≈ 60 for the next row.
			_resolutions.Add(new Resolution("1440x240p59-CE08" ,26.949M, 1440,114,124,38, 240,15,3,4, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 8, "4:3", true));
			_resolutions.Add(new Resolution("1440x240p60-CE08" ,26.9760M, 1440,114,124,38, 240,15,3,4, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 8, "4:3", true));
			_resolutions.Add(new Resolution("1440x240p59-CE09" ,27.000M, 1440,114,124,38, 240,15,3,4, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 9, "16:9", true));
			_resolutions.Add(new Resolution("1440x240p60-CE09" ,27.027M, 1440,114,124,38, 240,15,3,4, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 9, "16:9", true));
			// 2880+228+248+76=3432, double the 1716 of the 1440-wide rows, with the decimals
			// doubled to match: 54.054 million / (3432×525) = 30 for i60.
			_resolutions.Add(new Resolution("2880x480i59-CE10" ,54.000M, 2880,228,248,76, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1001, 10, "4:3", true));
			_resolutions.Add(new Resolution("2880x480i60-CE10" ,54.054M, 2880,228,248,76, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 10, "4:3", true));
			_resolutions.Add(new Resolution("2880x480i59-CE11" ,54.000M, 2880,228,248,76, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1001, 11, "16:9", true));
			_resolutions.Add(new Resolution("2880x480i60-CE11" ,54.054M, 2880,228,248,76, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 11, "16:9", true));
			_resolutions.Add(new Resolution("2880x240p59-CE12" ,54.000M, 2880,228,248,76, 240,15,3,4, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 12, "4:3", true));
			_resolutions.Add(new Resolution("2880x240p60-CE12" ,54.054M, 2880,228,248,76, 240,15,3,4, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 12, "4:3", true));
			_resolutions.Add(new Resolution("2880x240p59-CE13" ,54.000M, 2880,228,248,76, 240,15,3,4, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 13, "16:9", true));
			_resolutions.Add(new Resolution("2880x240p60-CE13" ,54.054M, 2880,228,248,76, 240,15,3,4, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 13, "16:9", true));
			// 1440+120+124+32=1716 again, split differently from the 1440x480i rows; 54.054
			// million / 900,900 = 60 because these rows are progressive.
			_resolutions.Add(new Resolution("1440x480p59-CE14" ,54.000M, 1440,120,124,32, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 14, "4:3", true));
			_resolutions.Add(new Resolution("1440x480p60-CE14" ,54.054M, 1440,120,124,32, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 14, "4:3", true));
			_resolutions.Add(new Resolution("1440x480p59-CE15" ,54.000M, 1440,120,124,32, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 15, "16:9", true));
			_resolutions.Add(new Resolution("1440x480p60-CE15" ,54.054M, 1440,120,124,32, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 15, "16:9", true));
			// 2200×(1080+36+5+4)=2,475,000, and 148.5 million gives 60 for the next row.
			// Progressive 1080-line rows use 36,5,4 where interlaced ones use 30,10,5; both total
			// 1125.
			_resolutions.Add(new Resolution("1920x1080p59-CE16" ,148.352M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 16, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080p60-CE16" ,148.500M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 16, "16:9", true));
			// First 50-rate rows: 720+68+64+12=864 and 576+39+5+5=625, and 27.000 million /
			// 540,000 = 50. Rows at this rate pass 1000 and have no 1001 partner.
			_resolutions.Add(new Resolution("720x576p50-CE17" ,27.000M, 720,68,64,12, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 17, "4:3", true));
			_resolutions.Add(new Resolution("720x576p50-CE18" ,27.000M, 720,68,64,12, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 18, "16:9", true));
			// Identical to CE04 except the fourth width integer, 440 instead of 110:
			// 1980×750=1,485,000, and 74.25 million / 1,485,000 = 50. The 50-rate 1080-line rows
			// likewise swap 88 for 528.
			_resolutions.Add(new Resolution("1280x720p50-CE19" ,74.250M, 1280,220,40,440, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 19, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080i50-CE20" ,74.250M, 1920,148,44,528, 1080,30,10,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Interlaced, 1000, 20, "16:9", true));
			// 1440+138+126+24=1728 with 625 gives 1,080,000; 27 million / 1,080,000 = 25, half the
			// i50 in the name.
			_resolutions.Add(new Resolution("1440x576i50-CE21" ,27.000M, 1440,138,126,24, 576,38,6,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 21, "4:3", true));
			_resolutions.Add(new Resolution("1440x576i50-CE22" ,27.000M, 1440,138,126,24, 576,38,6,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 22, "16:9", true));
			_resolutions.Add(new Resolution("1440x288p50-CE23" ,27.000M, 1440,138,126,24, 288,19,3,2, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 23, "4:3", true));
			_resolutions.Add(new Resolution("1440x288p50-CE24" ,27.000M, 1440,138,126,24, 288,19,3,2, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 24, "16:9", true));
			_resolutions.Add(new Resolution("2880x576i50-CE25" ,54.000M, 2880,276,252,48, 576,38,6,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 25, "4:3", true));
			_resolutions.Add(new Resolution("2880x576i50-CE26" ,54.000M, 2880,276,252,48, 576,38,6,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 26, "16:9", true));
			_resolutions.Add(new Resolution("2880x288p50-CE27" ,54.000M, 2880,276,252,48, 288,19,3,2, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 27, "4:3", true));
			_resolutions.Add(new Resolution("2880x288p50-CE28" ,54.000M, 2880,276,252,48, 288,19,3,2, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 28, "16:9", true));
			_resolutions.Add(new Resolution("1440x576p50-CE29" ,54.000M, 1440,136,128,24, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 29, "4:3", true));
			_resolutions.Add(new Resolution("1440x576p50-CE30" ,54.000M, 1440,136,128,24, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 30, "16:9", true));
			// 1920+148+44+528=2640, 2640×1125=2,970,000, and 148.5 million / 2,970,000 = 50.
			_resolutions.Add(new Resolution("1920x1080p50-CE31" ,148.500M, 1920,148,44,528, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 31, "16:9", true));
			// 1920+148+44+638=2750; 74.25 million / 3,093,750 = 24 for the next row, and 74.176
			// here is 74.25×1000/1001 for the 23 name.
			_resolutions.Add(new Resolution("1920x1080p23-CE32" ,74.176M, 1920,148,44,638, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 32, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080p24-CE32" ,74.250M, 1920,148,44,638, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 32, "16:9", true));
			// Same 2640 width total as CE31 at half the decimal: 74.25 million / 2,970,000 = 25.
			_resolutions.Add(new Resolution("1920x1080p25-CE33" ,74.250M, 1920,148,44,528, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 33, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080p29-CE34" ,74.176M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 34, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080p30-CE34" ,74.250M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 34, "16:9", true));
			// 2880+240+248+64=3432; 108.108 million / 1,801,800 = 60 for the next row, twice the
			// CE10 decimals because this one is progressive.
			_resolutions.Add(new Resolution("2880x480p59-CE35" ,108.000M, 2880,240,248,64, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 35, "4:3", true));
			_resolutions.Add(new Resolution("2880x480p60-CE35" ,108.108M, 2880,240,248,64, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 35, "4:3", true));
			_resolutions.Add(new Resolution("2880x480p59-CE36" ,108.000M, 2880,240,248,64, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 36, "16:9", true));
			_resolutions.Add(new Resolution("2880x480p60-CE36" ,108.108M, 2880,240,248,64, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 36, "16:9", true));
			// 2880+272+256+48=3456 with 625 gives 2,160,000; 108 million / 2,160,000 = 50.
			_resolutions.Add(new Resolution("2880x576p50-CE37" ,108.000M, 2880,272,256,48, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 37, "4:3", true));
			_resolutions.Add(new Resolution("2880x576p50-CE38" ,108.000M, 2880,272,256,48, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 38, "16:9", true));
			// The only row with mixed polarities, POSITIVE then NEGATIVE, and the first with a
			// false flag. Its groups differ from CE20: 1920+184+168+32=2304 and
			// 1080+114+10+46=1250, and 72 million / 2,880,000 = 25, half of i50.
			_resolutions.Add(new Resolution("1920x1080i50-CE39" ,72.000M, 1920,184,168,32, 1080,114,10,46, SyncPolarity.POSITIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 39, "16:9", false));
			// Doubling the CE20 decimal to 148.5 with the same 2640×1125 groups gives 50, half the
			// i100 in the name; the 100, 119/120, 200 and 239/240 rows through CE59 reuse earlier
			// groups with scaled decimals.
			_resolutions.Add(new Resolution("1920x1080i100-CE40" ,148.500M, 1920,148,44,528, 1080,30,10,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Interlaced, 1000, 40, "16:9", true));
			_resolutions.Add(new Resolution("1280x720p100-CE41" ,148.500M, 1280,220,40,440, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 41, "16:9", true));
			_resolutions.Add(new Resolution("720x576p100-CE42" ,54.000M, 720,68,64,12, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 42, "4:3", true));
			_resolutions.Add(new Resolution("720x576p100-CE43" ,54.000M, 720,68,64,12, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 43, "16:9", true));
			_resolutions.Add(new Resolution("1440x576i100-CE44" ,54.000M, 1440,138,126,24, 576,38,6,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 44, "4:3", true));
			_resolutions.Add(new Resolution("1440x576i100-CE45" ,54.000M, 1440,138,126,24, 576,38,6,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 45, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080i119-CE46" ,148.352M, 1920,148,44,88, 1080,30,10,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Interlaced, 1001, 46, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080i120-CE46" ,148.500M, 1920,148,44,88, 1080,30,10,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Interlaced, 1000, 46, "16:9", true));
			_resolutions.Add(new Resolution("1280x720p119-CE47" ,148.352M, 1280,220,40,110, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 47, "16:9", true));
			_resolutions.Add(new Resolution("1280x720p120-CE47" ,148.500M, 1280,220,40,110, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 47, "16:9", true));
			_resolutions.Add(new Resolution("720x480p119-CE48" ,54.000M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 48, "4:3", true));
			_resolutions.Add(new Resolution("720x480p120-CE48" ,54.054M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 48, "4:3", true));
			_resolutions.Add(new Resolution("720x480p119-CE49" ,54.000M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 49, "16:9", true));
			_resolutions.Add(new Resolution("720x480p120-CE49" ,54.054M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 49, "16:9", true));
			_resolutions.Add(new Resolution("1440x480i119-CE50" ,54.000M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1001, 50, "4:3", true));
			_resolutions.Add(new Resolution("1440x480i120-CE50" ,54.054M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 50, "4:3", true));
			_resolutions.Add(new Resolution("1440x480i119-CE51" ,54.000M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1001, 51, "16:9", true));
			_resolutions.Add(new Resolution("1440x480i120-CE51" ,54.054M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 51, "16:9", true));
			// 864 and 625 with 108 million give 200, four times the CE17 decimal for four times
			// its rate.
			_resolutions.Add(new Resolution("720x576p200-CE52" ,108.000M, 720,68,64,12, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 52, "4:3", true));
			_resolutions.Add(new Resolution("720x576p200-CE53" ,108.000M, 720,68,64,12, 576,39,5,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 53, "16:9", true));
			_resolutions.Add(new Resolution("1440x576i200-CE54" ,108.000M, 1440,138,126,24, 576,38,6,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 54, "4:3", true));
			_resolutions.Add(new Resolution("1440x576i200-CE55" ,108.000M, 1440,138,126,24, 576,38,6,5, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 55, "16:9", true));
			// 108.108 million / 450,450 = 240 for the next row; 108.000 gives about 239.76 for
			// this 239 name.
			_resolutions.Add(new Resolution("720x480p239-CE56" ,108.000M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 56, "4:3", true));
			_resolutions.Add(new Resolution("720x480p240-CE56" ,108.108M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 56, "4:3", true));
			_resolutions.Add(new Resolution("720x480p239-CE57" ,108.000M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1001, 57, "16:9", true));
			_resolutions.Add(new Resolution("720x480p240-CE57" ,108.108M, 720,60,62,16, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Progressive, 1000, 57, "16:9", true));
			_resolutions.Add(new Resolution("1440x480i239-CE58" ,108.000M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1001, 58, "4:3", true));
			_resolutions.Add(new Resolution("1440x480i240-CE58" ,108.108M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 58, "4:3", true));
			_resolutions.Add(new Resolution("1440x480i239-CE59" ,108.000M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1001, 59, "16:9", true));
			_resolutions.Add(new Resolution("1440x480i240-CE59" ,108.108M, 1440,114,124,38, 480,30,6,9, SyncPolarity.NEGATIVE, SyncPolarity.NEGATIVE, ScanTypes.Interlaced, 1000, 59, "16:9", true));
			// 1280+220+40+1760=3300 and 750 give 2,475,000; 59.4 million / 2,475,000 = 24 for the
			// next row. From here most rows pass false as the flag.
			_resolutions.Add(new Resolution("1280x720p23-CE60" ,59.341M, 1280,220,40,1760, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 60, "16:9", false));
			_resolutions.Add(new Resolution("1280x720p24-CE60" ,59.400M, 1280,220,40,1760, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 60, "16:9", false));
			// Width total 1280+220+40+2420=3960; 74.25 million / 2,970,000 = 25.
			_resolutions.Add(new Resolution("1280x720p25-CE61" ,74.250M, 1280,220,40,2420, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 61, "16:9", false));
			_resolutions.Add(new Resolution("1280x720p29-CE62" ,74.176M, 1280,220,40,1760, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 62, "16:9", false));
			_resolutions.Add(new Resolution("1280x720p30-CE62" ,74.250M, 1280,220,40,1760, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 62, "16:9", false));
			// 297 million / 2,475,000 = 120 with the CE16 groups. In this pair the 1000 row comes
			// first, and the two rows differ in the flag as well as in name and decimal.
			_resolutions.Add(new Resolution("1920x1080p120-CE63" ,297.000M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 63, "16:9", true));
			_resolutions.Add(new Resolution("1920x1080p119-CE63" ,296.703M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 63, "16:9", false));
			// Height group is 31,10,4 rather than 36,5,4 but still totals 1125; 297 million /
			// 2,970,000 = 100.
			_resolutions.Add(new Resolution("1920x1080p100-CE64" ,297.000M, 1920,148,44,528, 1080,31,10,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 64, "16:9", true));
			// CE65 through CE78 repeat the numbers of earlier 720 and 1080-line rows (CE65 matches
			// CE60, CE69 matches CE04, CE78 matches CE63) with the aspect string 64:27 and false
			// as the flag.
			_resolutions.Add(new Resolution("1280x720p23-CE65" ,59.341M, 1280,220,40,1760, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 65, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p24-CE65" ,59.400M, 1280,220,40,1760, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 65, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p25-CE66" ,74.250M, 1280,220,40,2420, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 66, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p29-CE67" ,74.176M, 1280,220,40,1760, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 67, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p30-CE67" ,74.250M, 1280,220,40,1760, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 67, "64:27", false));
			// Matches CE19: 1980×750 with 74.25 million gives 50.
			_resolutions.Add(new Resolution("1280x720p50-CE68" ,74.250M, 1280,220,40,440, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 68, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p59-CE69" ,74.176M, 1280,220,40,110, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 69, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p60-CE69" ,74.250M, 1280,220,40,110, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 69, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p100-CE70" ,148.500M, 1280,220,40,440, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 70, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p119-CE71" ,148.352M, 1280,220,40,110, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 71, "64:27", false));
			_resolutions.Add(new Resolution("1280x720p120-CE71" ,148.500M, 1280,220,40,110, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 71, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p23-CE72" ,74.176M, 1920,148,44,638, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 72, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p24-CE72" ,74.250M, 1920,148,44,638, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 72, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p25-CE73" ,74.250M, 1920,148,44,528, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 73, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p29-CE74" ,74.176M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 74, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p30-CE74" ,74.250M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 74, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p50-CE75" ,148.500M, 1920,148,44,528, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 75, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p59-CE76" ,148.352M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 76, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p60-CE76" ,148.500M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 76, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p100-CE77" ,297.000M, 1920,148,44,528, 1080,31,10,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 77, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p119-CE78" ,296.703M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 78, "64:27", false));
			_resolutions.Add(new Resolution("1920x1080p120-CE78" ,297.000M, 1920,148,44,88, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 78, "64:27", false));
			// New 1680 width: 1680+220+40+1360=3300, so 59.4 million / 2,475,000 = 24, the same
			// decimal as the 1280-wide CE60 because the width totals agree.
			_resolutions.Add(new Resolution("1680x720p23-CE79" ,59.341M, 1680,220,40,1360, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 79, "64:27", false));
			_resolutions.Add(new Resolution("1680x720p24-CE79" ,59.400M, 1680,220,40,1360, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 79, "64:27", false));
			// 1680+220+40+1228=3168; 59.4 million / 2,376,000 = 25, so this row keeps the 24 row's
			// decimal and shortens the width total instead.
			_resolutions.Add(new Resolution("1680x720p25-CE80" ,59.400M, 1680,220,40,1228, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 80, "64:27", false));
			// 1680+220+40+700=2640; 59.4 million / 1,980,000 = 30.
			_resolutions.Add(new Resolution("1680x720p29-CE81" ,59.341M, 1680,220,40,700, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 81, "64:27", false));
			_resolutions.Add(new Resolution("1680x720p30-CE81" ,59.400M, 1680,220,40,700, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 81, "64:27", false));
			// 1680+220+40+260=2200; 82.5 million / 1,650,000 = 50, and 99 million on the CE83 rows
			// gives 60 with the same groups.
			_resolutions.Add(new Resolution("1680x720p50-CE82" ,82.500M, 1680,220,40,260, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 82, "64:27", false));
			_resolutions.Add(new Resolution("1680x720p59-CE83" ,98.901M, 1680,220,40,260, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 83, "64:27", false));
			_resolutions.Add(new Resolution("1680x720p60-CE83" ,99.000M, 1680,220,40,260, 720,20,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 83, "64:27", false));
			// Height group grows to 720+95+5+5=825 with width 1680+220+40+60=2000: 165 million /
			// 1,650,000 = 100, and 198 million gives 120 on the CE85 rows.
			_resolutions.Add(new Resolution("1680x720p100-CE84" ,165.000M, 1680,220,40,60, 720,95,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 84, "64:27", false));
			_resolutions.Add(new Resolution("1680x720p119-CE85" ,197.802M, 1680,220,40,60, 720,95,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 85, "64:27", false));
			_resolutions.Add(new Resolution("1680x720p120-CE85" ,198.000M, 1680,220,40,60, 720,95,5,5, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 85, "64:27", false));
			// 2560+148+44+998=3750 and 1080+11+5+4=1100; 99 million / 4,125,000 = 24 for the next
			// row.
			_resolutions.Add(new Resolution("2560x1080p23-CE86" ,98.901M, 2560,148,44,998, 1080,11,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 86, "64:27", false));
			_resolutions.Add(new Resolution("2560x1080p24-CE86" ,99.000M, 2560,148,44,998, 1080,11,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 86, "64:27", false));
			// 2560+148+44+448=3200 with 1125: 90 million / 3,600,000 = 25.
			_resolutions.Add(new Resolution("2560x1080p25-CE87" ,90.000M, 2560,148,44,448, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 87, "64:27", false));
			// 2560+148+44+768=3520; 118.8 million / 3,960,000 = 30 for the next row, and 118.681 ≈
			// 118.8×1000/1001.
			_resolutions.Add(new Resolution("2560x1080p29-CE88" ,118.681M, 2560,148,44,768, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 88, "64:27", false));
			_resolutions.Add(new Resolution("2560x1080p30-CE88" ,118.800M, 2560,148,44,768, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 88, "64:27", false));
			// 2560+148+44+548=3300; 185.625 million / 3,712,500 = 50.
			_resolutions.Add(new Resolution("2560x1080p50-CE89" ,185.625M, 2560,148,44,548, 1080,36,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 89, "64:27", false));
			// 2560+148+44+248=3000 with 1100; 198 million / 3,300,000 = 60 for the next row.
			_resolutions.Add(new Resolution("2560x1080p59-CE90" ,197.802M, 2560,148,44,248, 1080,11,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 90, "64:27", false));
			_resolutions.Add(new Resolution("2560x1080p60-CE90" ,198.000M, 2560,148,44,248, 1080,11,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 90, "64:27", false));
			// Height group 1080+161+5+4=1250 with width 2560+148+44+218=2970: 371.25 million /
			// 3,712,500 = 100; CE92 uses a 3300 width total for 495 million / 4,125,000 = 120.
			_resolutions.Add(new Resolution("2560x1080p100-CE91" ,371.250M, 2560,148,44,218, 1080,161,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 91, "64:27", false));
			_resolutions.Add(new Resolution("2560x1080p119-CE92" ,494.505M, 2560,148,44,548, 1080,161,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 92, "64:27", false));
			_resolutions.Add(new Resolution("2560x1080p120-CE92" ,495.000M, 2560,148,44,548, 1080,161,5,4, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 92, "64:27", false));
			// 3840+296+88+1276=5500 and 2160+72+10+8=2250; 297 million / 12,375,000 = 24 for the
			// next row, and 296.703 is 297×1000/1001 rounded. The flag differs within this pair:
			// false on the 1001 row, true on the 1000 row.
			_resolutions.Add(new Resolution("3840x2160p23-CE93" ,296.703M, 3840,296,88,1276, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 93, "16:9", false));
			_resolutions.Add(new Resolution("3840x2160p24-CE93" ,297.000M, 3840,296,88,1276, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 93, "16:9", true));
			// 3840+296+88+1056=5280; 297 million / 11,880,000 = 25. CE96 keeps these groups and
			// doubles the decimal to 594 for 50.
			_resolutions.Add(new Resolution("3840x2160p25-CE94" ,297.000M, 3840,296,88,1056, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 94, "16:9", true));
			// 3840+296+88+176=4400; 297 million / 9,900,000 = 30, and CE97's 594 million gives 60.
			_resolutions.Add(new Resolution("3840x2160p29-CE95" ,296.703M, 3840,296,88,176, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 95, "16:9", false));
			_resolutions.Add(new Resolution("3840x2160p30-CE95" ,297.000M, 3840,296,88,176, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 95, "16:9", true));
			_resolutions.Add(new Resolution("3840x2160p50-CE96" ,594.000M, 3840,296,88,1056, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 96, "16:9", false));
			_resolutions.Add(new Resolution("3840x2160p59-CE97" ,593.407M, 3840,296,88,176, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 97, "16:9", false));
			_resolutions.Add(new Resolution("3840x2160p60-CE97" ,594.000M, 3840,296,88,176, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 97, "16:9", false));
			// 4096+296+88+1020 also totals 5500, so the 4096-wide CE98 shares CE93's decimals;
			// these rows carry the 256:135 aspect string.
			_resolutions.Add(new Resolution("4096x2160p23-CE98" ,296.703M, 4096,296,88,1020, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 98, "256:135", false));
			_resolutions.Add(new Resolution("4096x2160p24-CE98" ,297.000M, 4096,296,88,1020, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 98, "256:135", true));
			// From CE99 the 4096-wide rows use 128 instead of 296 in the second width position:
			// 4096+128+88+968=5280 for 25 and 4096+128+88+88=4400 for CE100's 30, again matching
			// the 3840-wide totals.
			_resolutions.Add(new Resolution("4096x2160p25-CE99" ,297.000M, 4096,128,88,968, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 99, "256:135", true));
			_resolutions.Add(new Resolution("4096x2160p29-CE100" ,296.703M, 4096,128,88,88, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 100, "256:135", false));
			_resolutions.Add(new Resolution("4096x2160p30-CE100" ,297.000M, 4096,128,88,88, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 100, "256:135", true));
			_resolutions.Add(new Resolution("4096x2160p50-CE101" ,594.000M, 4096,128,88,968, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 101, "256:135", false));
			_resolutions.Add(new Resolution("4096x2160p59-CE102" ,593.407M, 4096,128,88,88, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 102, "256:135", false));
			_resolutions.Add(new Resolution("4096x2160p60-CE102" ,594.000M, 4096,128,88,88, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 102, "256:135", false));
			// CE103 through CE107 repeat the CE93 through CE97 numbers with the aspect string
			// 64:27 and false as the flag throughout.
			_resolutions.Add(new Resolution("3840x2160p23-CE103" ,296.703M, 3840,296,88,1276, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 103, "64:27", false));
			_resolutions.Add(new Resolution("3840x2160p24-CE103" ,297.000M, 3840,296,88,1276, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 103, "64:27", false));
			_resolutions.Add(new Resolution("3840x2160p25-CE104" ,297.000M, 3840,296,88,1056, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 104, "64:27", false));
			_resolutions.Add(new Resolution("3840x2160p29-CE105" ,296.703M, 3840,296,88,176, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 105, "64:27", false));
			_resolutions.Add(new Resolution("3840x2160p30-CE105" ,297.000M, 3840,296,88,176, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 105, "64:27", false));
			_resolutions.Add(new Resolution("3840x2160p50-CE106" ,594.000M, 3840,296,88,1056, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 106, "64:27", false));
			_resolutions.Add(new Resolution("3840x2160p59-CE107" ,593.407M, 3840,296,88,176, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1001, 107, "64:27", false));
			_resolutions.Add(new Resolution("3840x2160p60-CE107" ,594.000M, 3840,296,88,176, 2160,72,10,8, SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, ScanTypes.Progressive, 1000, 107, "64:27", false));
			
			// Sets the field directly instead of through SelectedResolution, so no notification
			// and no ApplyTiming happen during construction; index 0 is the 640x480p59-CE01 row,
			// and the indexer cannot meet an empty list after the Adds above.
			_selectedResolution = _resolutions[0];
        }

		/// <summary>
		/// Reads the field rather than the property, so it uses the constructor's first row until
		/// something is assigned, and a null assigned through SelectedResolution is passed to
		/// Update unchanged along with the 0.
		/// </summary>
		protected override void OnApplyTiming() {
            Resolution.Update(_selectedResolution, 0);
        }
	}
}
