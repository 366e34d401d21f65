/*
 * Computes a video timing (active size, porches, sync widths, totals and pixel clock) from a
 * requested width, height and refresh rate with the CVT formula, and packs it into a Resolution.
 * The constructor only stores inputs. Every intermediate value is a getter-only property that is
 * recomputed on each read, so ToModeline pulls the whole chain from the inputs and constants. The
 * switch properties near the end choose between the standard-blanking values (U-named) and the
 * reduced-blanking values (Y-named) by _isReducedBlanking. Fields are not written after
 * construction, so repeated ToModeline calls yield equal results.
 */
using System;

namespace CORIOmaster.Core.Device
{
    public class CVTTimingFormula : Model, ITimingFormula
    {
        /// <summary>
        /// Inputs are truncated to int before any grid rounding, so 1919.9 pixels becomes 1919,
        /// which is later floored to 1912 with a granularity of 8. Interlacing is derived from
        /// scanType alone.
        /// </summary>
        public CVTTimingFormula(double horizontalPixels, double veritcalLines, double refreshRate, bool hasMargins, bool isReducedBlanking, bool isReducedBlankingVersion2, bool isFactored, ScanTypes scanType)
        {
            H_PIXELS = (int)horizontalPixels;
            V_LINES = (int)veritcalLines;
            IP_FREQ_RQD = refreshRate;
            _scanType = scanType;
            _isInterlaced = _scanType == ScanTypes.Interlaced;
            _hasMargins = hasMargins;
            _isReducedBlanking = isReducedBlanking;
            _isReducedBlankingVersion2 = isReducedBlankingVersion2;
            _isFactored = isFactored;
            // The aspect name is only copied into the Resolution; no timing value depends on it.
            _aspect = CORIOmaster.Core.Helpers.AspectHelper.FindNearestAspect(H_PIXELS, V_LINES).Name;
        }

        // INPUTS
        private double H_PIXELS;
        private double IP_FREQ_RQD;
        private double V_LINES;
        private bool _hasMargins;
        private bool _isInterlaced;
        private bool _isReducedBlanking;
        private bool _isReducedBlankingVersion2;
        private bool _isFactored;
        private ScanTypes _scanType;
        private string _aspect;

        //Constants
        private double K97 = 1.8;
        /// <summary>
        /// K102 and K103 are the two cell granularities chosen by CELL_GRAN.
        /// </summary>
        private double K102 = 8;
        private double K103 = 1;
        private double K110 = 8;
        private double K116 = 550;
        /// <summary>
        /// Minimum vertical back porch in lines; it bounds V_SYNC_BP and is part of RB_MIN_VBI.
        /// </summary>
        private double MIN_V_BPORCH = 6;
        private double MIN_V_PORCH = 3;
        /// <summary>
        /// These feed IDEAL_DUTY_CYCLE = C_PRIME - M_PRIME * H_PERIOD_EST / 1000, a percentage.
        /// </summary>
        private double M_PRIME = 300;
        private double C_PRIME = 30;
        private double K137 = 160;
        private double K138 = 80;
        private double K139 = 32;
        private double K141 = 460;
        private double K143 = 3;
        private double K144 = 1;
        private double K147 = 6;
        private double K148 = 6;
        private double K151 = 0.25;
        private double K152 = 0.001;

        //Calculations

        #region Non-reduced Horizontal

        private double CELL_GRAN
        {
            get
            {
                // Granularity depends on the version-2 flag alone: 1 pixel for version 2, 8
                // otherwise.
                return _isReducedBlankingVersion2 ? K103 : K102;
            }
        }

        private double V_SYNC
        {
            get
            {
                // Each candidate is the width a given aspect ratio implies for the active height,
                // floored to the cell grid. The first one equal to the rounded width picks the
                // vsync width. Example: 1080 lines give a 16:9 candidate of 1080*16/9 = 1920, so a
                // 1920 width yields 5 lines. With no match the result is 10, and version 2 always
                // yields 8.
                double x =
                    (CELL_GRAN_RND * Math.Floor(F44 * 4.0 / 3.0 / CELL_GRAN_RND)),
                y = (CELL_GRAN_RND * Math.Floor(F44 * 16.0 / 9.0 / CELL_GRAN_RND)),
                z = (CELL_GRAN_RND * Math.Floor(F44 * 16.0 / 10.0 / CELL_GRAN_RND)),
                w = (CELL_GRAN_RND * Math.Floor(F44 * 5.0 / 4.0 / CELL_GRAN_RND)),
                v = (CELL_GRAN_RND * Math.Floor(F44 * 15.0 / 9.0 / CELL_GRAN_RND));

                return _isReducedBlankingVersion2 ? 8
                        : x == F43 ? 4
                        : y == F43 ? 5
                        : z == F43 ? 6
                        : w == F43 ? 7
                        : v == F43 ? 7
                        : 10;
            }
        }

        private double F43
        {
            get
            {
                return H_PIXELS_RND;
            }
        }

        private double F44
        {
            get
            {
                // Full-frame active height: an interlaced 1081-line request gives 540 lines per
                // field and 1080 here.
                return _isInterlaced ? 2 * V_LINES_RND
                    : V_LINES_RND;
            }
        }

        private double K136
        {
            get
            {
                // This and the next three properties take the version-2 value only when both
                // reduced-blanking flags are set.
                return _isReducedBlanking && _isReducedBlankingVersion2 ? K138 : K137;
            }
        }

        private double RB_V_FPORCH
        {
            get
            {
                return _isReducedBlanking && _isReducedBlankingVersion2 ? K144 : K143;
            }
        }

        private double RB_MIN_V_BPORCH
        {
            get
            {
                return _isReducedBlanking && _isReducedBlankingVersion2 ? K148 : K147;
            }
        }

        private double CLOCK_STEP
        {
            get
            {
                return _isReducedBlanking && _isReducedBlankingVersion2 ? K152 : K151;
            }
        }

        private double CELL_GRAN_RND
        {
            get
            {
                return Math.Floor(CELL_GRAN);
            }
        }

        private double MARGIN_PER
        {
            get
            {
                return K97;
            }
        }

        private double MIN_V_PORCH_RND
        {
            get
            {
                return Math.Floor(MIN_V_PORCH);
            }
        }

        private double V_FIELD_RATE_RQD
        {
            get
            {
                return _isInterlaced ? IP_FREQ_RQD * 2.0 : IP_FREQ_RQD;
            }
        }

        private double H_PIXELS_RND
        {
            get
            {
                // Floors the width to the cell grid, e.g. 1366 with granularity 8 becomes 1360.
                return Math.Floor(H_PIXELS / CELL_GRAN_RND) * CELL_GRAN_RND;
            }
        }

        private double LEFT_MARGIN
        {
            get
            {
                // With margins, 1920 gives floor(1920*1.8/100/8)*8 = floor(4.32)*8 = 32 pixels per
                // side.
                return _hasMargins ? Math.Floor(H_PIXELS_RND * MARGIN_PER / 100 / CELL_GRAN_RND) * CELL_GRAN_RND : 0;
            }
        }

        private double RIGHT_MARGIN
        {
            get
            {
                return _hasMargins ? Math.Floor(H_PIXELS_RND * MARGIN_PER / 100 / CELL_GRAN_RND) * CELL_GRAN_RND : 0;
            }
        }

        private double TOTAL_ACTIVE_PIXELS
        {
            get
            {
                return (H_PIXELS_RND + LEFT_MARGIN + RIGHT_MARGIN);
            }
        }

        private double V_LINES_RND
        {
            get
            {
                // Per-field line count for interlaced; an odd total loses a line to the floor.
                return _isInterlaced ? Math.Floor(V_LINES / 2.0) : Math.Floor(V_LINES);
            }
        }

        private double TOP_MARGIN
        {
            get
            {
                // Vertical margins are floored to whole lines but not to the cell grid: 1080 gives
                // floor(19.44) = 19.
                return _hasMargins ? Math.Floor(MARGIN_PER / 100 * V_LINES_RND) : 0;
            }
        }

        private double BOT_MARGIN
        {
            get
            {
                return _hasMargins ? Math.Floor(MARGIN_PER / 100 * V_LINES_RND) : 0;
            }
        }

        private double INTERLACE
        {
            get
            {
                // Half a line added to each interlaced field's vertical totals.
                return _isInterlaced ? 0.5 : 0;
            }
        }

        private double MIN_VSYNC_BP
        {
            get
            {
                return K116;
            }
        }

        private double H_SYNC_PER
        {
            get
            {
                return K110;
            }
        }

        private double U25 //H_PERIOD_EST
        {
            get
            {
                // Estimated line period in microseconds: the field period minus the 550 µs minimum
                // sync-plus-back-porch time, spread over active lines, twice the top margin, the
                // minimum front porch and the interlace half line. For 1920x1080 at 60 Hz
                // progressive without margins: (1/60 - 0.00055)/1083*1e6 ≈ 14.8815.
                return ((1 / V_FIELD_RATE_RQD - MIN_VSYNC_BP / 1000000) / (V_LINES_RND + 2 * TOP_MARGIN + MIN_V_PORCH_RND + INTERLACE)) * 1000000;
            }
        }

        private double U28
        {
            get
            {
                // Lines needed to cover 550 µs, always rounding up by floor plus one: 550/14.8815
                // ≈ 36.96 gives 37.
                return Math.Floor(MIN_VSYNC_BP / H_PERIOD_EST) + 1;
            }
        }

        private double U29
        {
            get
            {
                return MIN_VSYNC_BP / H_PERIOD_EST;
            }
        }

        private double V_SYNC_BP
        {
            get
            {
                // Keeps sync plus back porch at least vsync plus MIN_V_BPORCH; in the example 5+6
                // = 11 is below 37, so 37 stands.
                return U28 < V_SYNC + MIN_V_BPORCH ? V_SYNC + MIN_V_BPORCH : U28;
            }
        }

        private double U33
        {
            get
            {
                return V_SYNC_BP - V_SYNC_RND;
            }
        }

        private double U36
        {
            get
            {
                // Total lines per field: 1080 + 37 + 3 = 1120 in the example.
                return V_LINES_RND + TOP_MARGIN + BOT_MARGIN + V_SYNC_BP + INTERLACE + MIN_V_PORCH_RND;
            }
        }

        private double IDEAL_DUTY_CYCLE
        {
            get
            {
                // Example: 30 - 300*14.8815/1000 ≈ 25.54 percent.
                return C_PRIME - (M_PRIME * H_PERIOD_EST / 1000);
            }
        }

        private double U42
        {
            get
            {
                // Blanking is sized so blank/(active+blank) matches the duty cycle, which is
                // clamped to at least 20 percent. It is floored to twice the cell granularity so
                // that halving it for the back porch stays on the grid. Example: 1920*25.54/74.46
                // ≈ 658.4, /16 floors to 41, giving 656.
                return IDEAL_DUTY_CYCLE < 20 ? (Math.Floor(TOTAL_ACTIVE_PIXELS * 20 / 80 / (2 * CELL_GRAN_RND))) * (2 * CELL_GRAN_RND)
                        : (Math.Floor(TOTAL_ACTIVE_PIXELS * IDEAL_DUTY_CYCLE / (100 - IDEAL_DUTY_CYCLE) / (2 * CELL_GRAN_RND))) * (2 * CELL_GRAN_RND);
            }
        }

        private double U45
        {
            get
            {
                // Example: 1920 + 656 = 2576 pixels per line.
                return TOTAL_ACTIVE_PIXELS + H_BLANK;
            }
        }

        private double U48
        {
            get
            {
                // Pixel clock in MHz, floored to CLOCK_STEP (0.25 here): 2576/14.8815 ≈ 173.10
                // becomes 173.00.
                return CLOCK_STEP * Math.Floor(TOTAL_PIXELS / H_PERIOD_EST / CLOCK_STEP);
            }
        }

        private double nonrounded_ACT_PIXEL_FREQ
        {
            get
            {
                return TOTAL_PIXELS / H_PERIOD_EST;
            }
        }

        private double U52 //ACT_H_FREQ
        {
            get
            {
                // Line rate in kHz: 1000*173/2576 ≈ 67.16.
                return (1000 * ACT_PIXEL_FREQ / TOTAL_PIXELS);
            }
        }

        private double U55 //ACT_FIELD_RATE
        {
            get
            {
                // Field rate in Hz: 67158/1120 ≈ 59.96, slightly under the requested 60 because
                // the clock was floored.
                return 1000 * ACT_H_FREQ / TOTAL_V_LINES;
            }
        }

        private double U58 //ACT_FRAME_RATE
        {
            get
            {
                return _isInterlaced ? ACT_FIELD_RATE / 2 : ACT_FIELD_RATE;
            }
        }

        #endregion

        #region Reduced Horizontal

        private double RB_MIN_V_BLANK
        {
            get
            {
                return K141;
            }
        }

        private double RB_H_SYNC
        {
            get
            {
                return K139;
            }
        }

        private double RB_H_BLANK
        {
            get
            {
                return K136;
            }
        }

        private double Y25 //H_PERIOD_EST
        {
            get
            {
                // Reduced-blanking line period in microseconds, with a 460 µs minimum vertical
                // blank. For 1920x1080 at 60 Hz: (16666.67 - 460)/1080 ≈ 15.006.
                return (1000000 / V_FIELD_RATE_RQD - RB_MIN_V_BLANK) / (V_LINES_RND + TOP_MARGIN + BOT_MARGIN);
            }
        }

        private double VBI_LINES
        {
            get
            {
                // Rounds up by floor plus one: floor(460/15.006) + 1 = 31 lines.
                return Math.Floor(RB_MIN_V_BLANK / H_PERIOD_EST) + 1;
            }
        }

        private double Y29
        {
            get
            {
                return RB_MIN_V_BLANK / H_PERIOD_EST;
            }
        }

        private double RB_MIN_VBI
        {
            get
            {
                // Smallest allowed blank: front porch + vsync + back porch = 3 + 5 + 6 = 14 for
                // version 1.
                return (RB_V_FPORCH + V_SYNC_RND + MIN_V_BPORCH);
            }
        }

        private double ACT_VBI_LINES
        {
            get
            {
                // Raises the blank to that minimum when needed; in the example 31 stands.
                return VBI_LINES < RB_MIN_VBI ? RB_MIN_VBI : VBI_LINES;
            }
        }

        private double Y36
        {
            get
            {
                // Example: 31 + 1080 = 1111 lines.
                return ACT_VBI_LINES + V_LINES_RND + TOP_MARGIN + BOT_MARGIN + INTERLACE;
            }
        }

        private double Y39
        {
            get
            {
                // Example: 160 + 1920 = 2080 pixels per line; version 2 blanks 80 instead.
                return RB_H_BLANK + TOTAL_ACTIVE_PIXELS;
            }
        }

        private double factor
        {
            get
            {
                // Only when both reduced-blanking flags and the factored flag are set is the clock
                // divided by 1.001.
                return _isReducedBlanking && _isReducedBlankingVersion2 && _isFactored ? 1.0 / 1.001 : 1.0;
            }
        }

        /// <summary>
        /// Example: 60*1111*2080/1e6 ≈ 138.65 MHz, floored to a 0.25 step gives 138.50.
        /// </summary>
        private double Y42
        {
            get
            {
                // The required field rate drives the reduced-blanking clock directly. The result
                // is scaled by the factor and then floored to CLOCK_STEP, so it stays on the step
                // grid.
                return CLOCK_STEP * Math.Floor(V_FIELD_RATE_RQD * TOTAL_V_LINES * TOTAL_PIXELS / 1000 / 1000 * factor / CLOCK_STEP);
            }
        }

        private double Y43
        {
            get
            {
                return V_FIELD_RATE_RQD * TOTAL_V_LINES * TOTAL_PIXELS / 1000 / 1000 * factor;
            }
        }

        private double Y46
        {
            get
            {
                // Example: 1000*138.5/2080 ≈ 66.59 kHz.
                return 1000 * ACT_PIXEL_FREQ / TOTAL_PIXELS;
            }
        }

        private double Y49
        {
            get
            {
                // Example: 66587/1111 ≈ 59.93 Hz.
                return 1000 * ACT_H_FREQ / TOTAL_V_LINES;
            }
        }

        private double Y52
        {
            get
            {
                return _isInterlaced ? ACT_FIELD_RATE / 2 : ACT_FIELD_RATE;
            }
        }

        private double Y21
        {
            get
            {
                // Fixed 32-pixel hsync for reduced blanking.
                return RB_H_SYNC;
            }
        }

        private double Y22
        {
            get
            {
                return RB_H_BLANK;
            }
        }

        #endregion

        //Control methods
        private double H_PERIOD_EST
        {
            get
            {
                // Each switch picks the U or Y value, and both chains read shared quantities such
                // as this one through the switches, so one flag redirects every derived value
                // together.
                return _isReducedBlanking ? Y25 : U25;
            }
        }

        private double ACT_H_FREQ
        {
            get
            {
                return _isReducedBlanking ? Y46 : U52;
            }
        }

        private double ACT_FIELD_RATE
        {
            get
            {
                return _isReducedBlanking ? Y49 : U55;
            }
        }

        private double ACT_FRAME_RATE
        {
            get
            {
                return _isReducedBlanking ? Y52 : U58;
            }
        }

        private double ACT_PIXEL_FREQ
        {
            get
            {
                return _isReducedBlanking ? Y42 : U48;
            }
        }

        private double TOTAL_PIXELS
        {
            get
            {
                return _isReducedBlanking ? Y39 : U45;
            }
        }

        private double H_BLANK
        {
            get
            {
                return _isReducedBlanking ? Y22 : U42;
            }
        }

        private double H_FRONT_PORCH
        {
            get
            {
                // The front porch is what remains of the blank: 656-328-200 = 128 in the standard
                // example, and 160-80-32 = 48 with reduced blanking.
                return H_BLANK - H_BACK_PORCH - H_SYNC_RND;
            }
        }

        private double H_SYNC_RND
        {
            get
            {
                // The standard hsync is 8 percent of the total line, floored to the cell grid:
                // 2576*0.08 = 206.08 becomes 200.
                return _isReducedBlanking ? Y21 : Math.Floor(H_SYNC_PER / 100 * TOTAL_PIXELS / CELL_GRAN_RND) * CELL_GRAN_RND;
            }
        }

        private double H_BACK_PORCH
        {
            get
            {
                // Half the blank; the standard blank is a multiple of twice the granularity, so
                // this stays on whole cells.
                return (H_BLANK / 2);
            }
        }

        private double TOTAL_V_LINES
        {
            get
            {
                return _isReducedBlanking ? Y36 : U36;
            }
        }

        private double V_BLANK
        {
            get
            {
                // Example: 37 + 3 = 40 lines standard, 31 reduced.
                return _isReducedBlanking ? ACT_VBI_LINES : V_SYNC_BP + MIN_V_PORCH_RND;
            }
        }

        private double V_FRONT_PORCH
        {
            get
            {
                // This and V_BACK_PORCH reference each other, but in every case one side is fixed,
                // so neither recurses endlessly. Version 2 takes the remainder after its fixed
                // back porch and 8-line sync.
                return !_isReducedBlanking ? MIN_V_PORCH_RND : (_isReducedBlankingVersion2 ? V_BLANK - V_BACK_PORCH - V_SYNC_RND : RB_V_FPORCH);
            }
        }

        private double V_SYNC_RND
        {
            get
            {
                // Truncates to a whole line count.
                return (int)V_SYNC;
            }
        }

        private double V_BACK_PORCH
        {
            get
            {
                // Example: 40-3-5 = 32 standard, 31-3-5 = 23 reduced version 1.
                return !_isReducedBlanking || !_isReducedBlankingVersion2 ? V_BLANK - V_FRONT_PORCH - V_SYNC_RND : RB_MIN_V_BPORCH;
            }
        }

        //Control methods
        public Resolution ToModeline()
        {
            // Rounding affects only the name, not the timing fields.
            double actFrameRate = Math.Round(ACT_FRAME_RATE, 2);

            Resolution resolution = new Resolution();
            // The name prints the requested size, not the rounded one, e.g. 1920x1080p59.96cvt or
            // 1920x1080p59.93cvt-rb. Interlaced names show twice the frame rate.
            resolution.Name = String.Format("{0}x{1}" + (_scanType == ScanTypes.Interlaced ? "i" : "p") +
                        "{2}cvt{3}", H_PIXELS, V_LINES, _isInterlaced ? actFrameRate * 2 : actFrameRate,
                        _isReducedBlanking ? _isReducedBlankingVersion2 ? "-rb2" : "-rb" : "");
            resolution.ScanType = _scanType;
            resolution.IsInterlaced = _isInterlaced;
            resolution.VideoFormat = VideoFormats.TwoD;
            resolution.CEAID = 0;
            resolution.IsDiv1001 = false;
            // HActive is the grid-rounded width and VActive is the full-frame height.
            resolution.HActive = (int)H_PIXELS_RND;
            resolution.VActive = (int)F44;
            resolution.HorizontalFrontPorch = (int)H_FRONT_PORCH;
            // Interlaced vertical values are doubled to full-frame lines, and the front porch also
            // absorbs the half line: 3 becomes 2*(3+0.5) = 7.
            resolution.VerticalFrontPorch = _isInterlaced ? (int)(2 * (V_FRONT_PORCH + INTERLACE)) : (int)V_FRONT_PORCH;
            resolution.HorizontalBackPorch = (int)H_BACK_PORCH;
            resolution.VerticalBackPorch = _isInterlaced ? (int)(2 * V_BACK_PORCH) : (int)V_BACK_PORCH;
            resolution.HorizontalSyncPulse = (int)H_SYNC_RND;
            resolution.VerticalSyncPulse = _isInterlaced ? (int)(2 * V_SYNC_RND) : (int)V_SYNC_RND;
            resolution.Aspect = _aspect;
            // Reduced blanking uses positive hsync and negative vsync; standard blanking uses the
            // reverse.
            resolution.HSyncPolarity = _isReducedBlanking ? SyncPolarity.Positive : SyncPolarity.Negative;
            resolution.VSyncPolarity = _isReducedBlanking ? SyncPolarity.Negative : SyncPolarity.Positive;
            // Pixel clock in MHz, already on the CLOCK_STEP grid.
            resolution.PixelClock = (decimal)ACT_PIXEL_FREQ;
            // 1001 when the version-2 and factored flags are both set, 1000 otherwise; IsDiv1001
            // stays false either way.
            resolution.Factor = _isReducedBlankingVersion2 && _isFactored ? 1001 : 1000;

            return resolution;
        }
    }
}
