/*
 * Offers a fixed catalogue of 80 timing entries for the user to pick from, and pushes the picked
 * entry into the timing this view model edits. The constructor passes the incoming Resolution and
 * a label to TimingViewModel, fills the catalogue and preselects its first entry without any side
 * effects. After that, each assignment to SelectedResolution stores the entry, raises a change
 * notification and calls the inherited ApplyTiming. OnApplyTiming hands the selected entry to
 * Resolution.Update. The catalogue and the selection are the only state this class adds to its
 * base.
 */
using System.Collections.ObjectModel;
using CORIOmaster.Core.Device;

namespace CORIOdiscover.ViewModels
{
    /// <summary>
    /// A TimingViewModel whose choices come from a built-in list rather than free entry. The only
    /// behaviour it overrides is OnApplyTiming; everything else, including ApplyTiming and
    /// OnPropertyChanged, is inherited.
    /// </summary>
    public class DMTTimingViewModel : TimingViewModel
    {
        /// <summary>
        /// Created at field initialisation, so the constructor can add to it straight away. It
        /// stays non-empty after construction unless a caller replaces or clears it.
        /// </summary>
        private ObservableCollection<Resolution> _resolutions = new ObservableCollection<Resolution>();
        /// <summary>
        /// Exposed as an ObservableCollection so adds and removes on the same instance are reported
        /// to bindings through the collection's own change events.
        /// </summary>
        public ObservableCollection<Resolution> Resolutions
        {
            get
            {
                return _resolutions;
            }

            set
            {
                // Swaps the whole backing collection and raises no property notification, so a
                // binding that has already read Resolutions keeps the previous instance. The
                // selection is not checked against the new list and may point at an entry it no
                // longer holds.
                _resolutions = value;
            }
        }

        /// <summary>
        /// Backing field for SelectedResolution. The constructor writes it directly so that the
        /// setter's side effects do not run during construction.
        /// </summary>
        private Resolution _selectedResolution;
        public Resolution SelectedResolution
        {
            get => _selectedResolution;
            // Each assignment runs all three steps, even when the same entry is assigned again.
            // Null is stored as given, since no value is checked here.
            set
            {
                _selectedResolution = value;
                // Notification is raised before ApplyTiming, so listeners see the new selection
                // even if applying the timing throws afterwards.
                OnPropertyChanged("SelectedResolution");
                // Inherited from TimingViewModel. It runs on every assignment, including ones from
                // a bound control, so a new pick from the list takes effect at once.
                ApplyTiming();
            }
        }

        /// <summary>
        /// The base constructor receives the Resolution being edited along with a fixed descriptive
        /// label. It runs before any entry is added to the catalogue.
        /// </summary>
        public DMTTimingViewModel(Resolution r) : base(r, "DMT 1.0r11 (VESA Display Monitor Timing)")
        {
            // Sets the inherited EditableProperties to EditableProperty.NameAspect, the only
            // editability setting this class chooses.
            EditableProperties = EditableProperty.NameAspect;
            // Entries are added in ascending order of the DM suffix in their names, from DM01 to
            // DM50, with no gaps. Index 0 is therefore this entry, which the constructor
            // preselects below. Each entry is passed the same argument shape: a name, a decimal
            // with an M suffix, ten integers, two SyncPolarity values, a ScanTypes value, two more
            // integers, an aspect string and a bool. In every entry, the first integer repeats the
            // width in the name and the fifth repeats the height.
            _resolutions.Add(new Resolution("640x350p85-DM01", 31.5M, 640, 96, 64, 32, 350, 60, 3, 32, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "16:9", true));
            _resolutions.Add(new Resolution("640x400p85-DM02", 31.5M, 640, 96, 64, 32, 400, 41, 3, 1, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("720x400p85-DM03", 35.5M, 720, 108, 72, 36, 400, 42, 3, 1, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:9", true));
            _resolutions.Add(new Resolution("640x480p60-DM04", 25.175M, 640, 48, 96, 16, 480, 33, 2, 10, SyncPolarity.Low, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("640x480p72-DM05", 31.5M, 640, 128, 40, 24, 480, 28, 3, 9, SyncPolarity.Low, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("640x480p75-DM06", 31.5M, 640, 120, 64, 16, 480, 16, 3, 1, SyncPolarity.Low, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("640x480p85-DM07", 36M, 640, 80, 56, 56, 480, 25, 3, 1, SyncPolarity.Low, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("800x600p56-DM08", 36M, 800, 128, 72, 24, 600, 22, 2, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("800x600p60-DM09", 40M, 800, 88, 128, 40, 600, 23, 4, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("800x600p72-DM0A", 50M, 800, 64, 120, 56, 600, 23, 6, 37, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("800x600p75-DM0B", 49.5M, 800, 160, 80, 16, 600, 21, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("800x600p85-DM0C", 56.25M, 800, 152, 64, 32, 600, 27, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            // The first entry with "-RB-" in its name. Every such entry in this list passes 80, 32
            // and 48 as the three integers after the width, and SyncPolarity.Hi followed by
            // SyncPolarity.Low.
            _resolutions.Add(new Resolution("800x600p120-RB-DM0D", 73.25M, 800, 80, 32, 48, 600, 29, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("848x480p60-DM0E", 33.75M, 848, 112, 112, 16, 480, 23, 8, 6, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:9", true));
            // The only entry that passes ScanTypes.Interlaced, matching the "i" in its name; every
            // other entry is Progressive. It is also the first entry whose final flag is false.
            _resolutions.Add(new Resolution("1024x768i43-DM0F", 44.9M, 1024, 56, 176, 8, 768, 45, 4, 0, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Interlaced, 1000, 0, "4:3", false));
            // Entries that do not carry "-RB-" vary their integer and polarity values per entry
            // rather than sharing a fixed set.
            _resolutions.Add(new Resolution("1024x768p60-DM10", 65M, 1024, 160, 136, 24, 768, 29, 6, 3, SyncPolarity.Low, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1024x768p70-DM11", 75M, 1024, 144, 136, 24, 768, 29, 6, 3, SyncPolarity.Low, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1024x768p75-DM12", 78.75M, 1024, 176, 96, 16, 768, 28, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1024x768p85-DM13", 94.5M, 1024, 208, 96, 48, 768, 36, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1024x768p120-RB-DM14", 115.5M, 1024, 80, 32, 48, 768, 38, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1152x864p75-DM15", 108M, 1152, 256, 128, 64, 864, 32, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1280x768p60-RB-DM16", 68.25M, 1280, 80, 32, 48, 768, 12, 7, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "5:3", true));
            _resolutions.Add(new Resolution("1280x768p60-DM17", 79.5M, 1280, 192, 128, 64, 768, 20, 7, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "5:3", true));
            _resolutions.Add(new Resolution("1280x768p75-DM18", 102.25M, 1280, 208, 128, 80, 768, 27, 7, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "5:3", true));
            _resolutions.Add(new Resolution("1280x768p85-DM19", 117.5M, 1280, 216, 136, 80, 768, 31, 7, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "5:3", true));
            _resolutions.Add(new Resolution("1280x768p120-RB-DM1A", 140.25M, 1280, 80, 32, 48, 768, 35, 7, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "5:3", true));
            _resolutions.Add(new Resolution("1280x800p60-RB-DM1B", 71M, 1280, 80, 32, 48, 800, 14, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1280x800p60-DM1C", 83.5M, 1280, 200, 128, 72, 800, 22, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1280x800p75-DM1D", 106.5M, 1280, 208, 128, 80, 800, 29, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1280x800p85-DM1E", 122.5M, 1280, 216, 136, 80, 800, 34, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1280x800p120-RB-DM1F", 146.25M, 1280, 80, 32, 48, 800, 38, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1280x960p60-DM20", 108M, 1280, 312, 112, 96, 960, 36, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1280x960p85-DM21", 148.5M, 1280, 224, 160, 64, 960, 47, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            // This entry and DM26 below have a non-empty aspect string but still pass false as the
            // final flag. The value of the flag therefore cannot be read off from the aspect
            // string alone.
            _resolutions.Add(new Resolution("1280x960p120-RB-DM22", 175.5M, 1280, 80, 32, 48, 960, 50, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", false));
            _resolutions.Add(new Resolution("1280x1024p60-DM23", 108M, 1280, 248, 112, 48, 1024, 38, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "5:4", true));
            _resolutions.Add(new Resolution("1280x1024p75-DM24", 135M, 1280, 248, 144, 16, 1024, 38, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "5:4", true));
            _resolutions.Add(new Resolution("1280x1024p85-DM25", 157.5M, 1280, 224, 160, 64, 1024, 44, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "5:4", true));
            _resolutions.Add(new Resolution("1280x1024p120-RB-DM26", 187.25M, 1280, 80, 32, 48, 1024, 50, 7, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "5:4", false));
            _resolutions.Add(new Resolution("1360x768p60-DM27", 85.5M, 1360, 256, 112, 64, 768, 18, 6, 3, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:9", true));
            _resolutions.Add(new Resolution("1360x768p120-RB-DM28", 148.25M, 1360, 80, 32, 48, 768, 37, 5, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "16:9", true));
            _resolutions.Add(new Resolution("1400x1050p60-RB-DM29", 101M, 1400, 80, 32, 48, 1050, 23, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1400x1050p60-DM2A", 121.75M, 1400, 232, 144, 88, 1050, 32, 4, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1400x1050p75-DM2B", 156M, 1400, 248, 144, 104, 1050, 42, 4, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            // Another entry with an aspect string but a false final flag, directly before the
            // first entry that passes an empty aspect string.
            _resolutions.Add(new Resolution("1400x1050p85-DM2C", 179.5M, 1400, 256, 152, 104, 1050, 48, 4, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", false));
            // Every entry that passes an empty aspect string also passes false as its final flag.
            // The reverse does not hold, as the DM0F, DM22, DM26 and DM2C entries show.
            _resolutions.Add(new Resolution("1400x1050p120-RB-DM2D", 208M, 1400, 80, 32, 48, 1050, 55, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1440x900p60-RB-DM2E", 88.75M, 1440, 80, 32, 48, 900, 17, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1440x900p60-DM2F", 106.5M, 1440, 232, 152, 80, 900, 25, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1440x900p75-DM30", 136.75M, 1440, 248, 152, 96, 900, 33, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1440x900p85-DM31", 157M, 1440, 256, 152, 104, 900, 39, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1440x900p120-RB-DM32", 182.75M, 1440, 80, 32, 48, 900, 44, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
            // DM33 to DM37 share every integer and polarity argument and differ only in the
            // decimal value and in the rate shown in their names.
            _resolutions.Add(new Resolution("1600x1200p60-DM33", 162M, 1600, 304, 192, 64, 1200, 46, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "4:3", true));
            _resolutions.Add(new Resolution("1600x1200p65-DM34", 175.5M, 1600, 304, 192, 64, 1200, 46, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1600x1200p70-DM35", 189M, 1600, 304, 192, 64, 1200, 46, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1600x1200p75-DM36", 202.5M, 1600, 304, 192, 64, 1200, 46, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1600x1200p85-DM37", 229.5M, 1600, 304, 192, 64, 1200, 46, 3, 1, SyncPolarity.Hi, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1600x1200p120-RB-DM38", 268.25M, 1600, 80, 32, 48, 1200, 64, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
            // Entries are grouped by size in the same order as their suffixes, so a "-RB-" entry
            // can come before the standard entry of the same size and rate, as here with DM39 and
            // DM3A.
            _resolutions.Add(new Resolution("1680x1050p60-RB-DM39", 119M, 1680, 80, 32, 48, 1050, 21, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1680x1050p60-DM3A", 146.25M, 1680, 280, 176, 104, 1050, 30, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1680x1050p75-DM3B", 187M, 1680, 296, 176, 120, 1050, 40, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1680x1050p85-DM3C", 214.75M, 1680, 304, 176, 128, 1050, 46, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1680x1050p120-RB-DM3D", 245.5M, 1680, 80, 32, 48, 1050, 53, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1792x1344p60-DM3E", 204.75M, 1792, 328, 200, 128, 1344, 46, 3, 1, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1792x1344p75-DM3F", 261M, 1792, 352, 216, 96, 1344, 69, 3, 1, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1792x1344p120-RB-DM40", 333.25M, 1792, 80, 32, 48, 1344, 72, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1856x1392p60-DM41", 218.25M, 1856, 352, 224, 96, 1392, 43, 3, 1, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1856x1392p75-DM42", 288M, 1856, 352, 224, 128, 1392, 104, 3, 1, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1856x1392p120-RB-DM43", 356.5M, 1856, 80, 32, 48, 1392, 75, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
            // Within the 1920x1200 group, only this entry has an aspect string and a true flag;
            // DM45 to DM48 pass "" and false.
            _resolutions.Add(new Resolution("1920x1200p60-RB-DM44", 154M, 1920, 80, 32, 48, 1200, 26, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "16:10", true));
            _resolutions.Add(new Resolution("1920x1200p60-DM45", 193.25M, 1920, 336, 200, 136, 1200, 36, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1920x1200p75-DM46", 245.25M, 1920, 344, 208, 136, 1200, 46, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1920x1200p85-DM47", 281.25M, 1920, 352, 208, 144, 1200, 53, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1920x1200p120-RB-DM48", 317M, 1920, 80, 32, 48, 1200, 62, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1920x1440p60-DM49", 234M, 1920, 344, 208, 128, 1440, 56, 3, 1, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1920x1440p75-DM4A", 297M, 1920, 352, 224, 144, 1440, 56, 3, 1, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("1920x1440p120-RB-DM4B", 380.5M, 1920, 80, 32, 48, 1440, 78, 4, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("2560x1600p60-RB-DM4C", 268.5M, 2560, 80, 32, 48, 1600, 37, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));
			_resolutions.Add(new Resolution("2560x1600p60-DM4D", 348.5M, 2560, 472, 280, 192, 1600, 49, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("2560x1600p75-DM4E", 443.25M, 2560, 488, 280, 208, 1600, 63, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            _resolutions.Add(new Resolution("2560x1600p85-DM4F", 505.25M, 2560, 488, 280, 208, 1600, 73, 6, 3, SyncPolarity.Low, SyncPolarity.Hi, ScanTypes.Progressive, 1000, 0, "", false));
            // The last entry, DM50. The constant 1000 and 0 arguments appear unchanged in all 80
            // entries.
            _resolutions.Add(new Resolution("2560x1600p120-RB-DM50", 552.75M, 2560, 80, 32, 48, 1600, 85, 6, 3, SyncPolarity.Hi, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "", false));



            // The field is assigned directly instead of going through SelectedResolution. As a
            // result, no change notification is raised and ApplyTiming does not run while the
            // object is still being constructed. Index 0 is valid because 80 entries were added
            // just above.
            _selectedResolution = _resolutions[0];
        }

        /// <summary>
        /// The hook this class provides to its base. It copies the current selection into the
        /// timing instead of computing anything itself.
        /// </summary>
        protected override void OnApplyTiming()
        {
            // Reads SelectedResolution at the time of the call, so it uses whatever entry the
            // setter or the constructor stored last. The second argument is always 0 here.
            Resolution.Update(SelectedResolution, 0);
        }
    }
}
