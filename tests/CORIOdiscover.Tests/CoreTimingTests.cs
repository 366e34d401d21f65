/*
 * Checks timing arithmetic on CVTTimingFormula and Resolution, with no device involved. It covers
 * the 1080p60 modeline that a CVT calculation yields with and without reduced blanking. It also
 * covers how "Resolutions.ResolutionN.Prop = value" table lines are parsed into a Resolution, the
 * vertical frequency of progressive and interlaced timings, and the validation errors raised when
 * size or clock drop to zero or below. Each test builds its own Resolution, so the tests share no
 * state.
 */
using CORIOmaster.Core.Device;
using Xunit;

namespace CORIOdiscover.Tests
{
    public class CoreTimingTests
    {
        /// <summary>
        /// The two rows are the standard and the reduced-blanking 1080p60 timings. Their totals are
        /// 1920+128+200+328 = 2576 by 1080+3+5+32 = 1120, and 1920+48+32+80 = 2080 by 1080+3+5+23 =
        /// 1111.
        /// </summary>
        [Theory]
        [InlineData(false, 173.00, 128, 200, 328, 3, 5, 32, SyncPolarity.Negative, SyncPolarity.Positive)]
        [InlineData(true, 138.50, 48, 32, 80, 3, 5, 23, SyncPolarity.Positive, SyncPolarity.Negative)]
        public void CvtModelineOf1080p60(bool reducedBlanking, double clock, int hFront, int hSync, int hBack,
            int vFront, int vSync, int vBack, SyncPolarity hPolarity, SyncPolarity vPolarity)
        {
            // Only the reduced-blanking flag varies between the rows; the other boolean arguments
            // stay false and the scan is progressive.
            var r = new CVTTimingFormula(1920, 1080, 60, false, reducedBlanking, false, false, ScanTypes.Progressive).ToModeline();

            // The expected clock is not the raw product of the totals. 2576 x 1120 x 60 gives
            // 173.1072 MHz against the expected 173.00, and 2080 x 1111 x 60 gives 138.6528
            // against 138.50, so each row pins the clock the formula settles on.
            Assert.Equal((decimal)clock, decimal.Round(r.PixelClock, 2));
            Assert.Equal((1920, hFront, hSync, hBack), (r.HActive, r.HorizontalFrontPorch, r.HorizontalSyncPulse, r.HorizontalBackPorch));
            Assert.Equal((1080, vFront, vSync, vBack), (r.VActive, r.VerticalFrontPorch, r.VerticalSyncPulse, r.VerticalBackPorch));
            // Standard blanking expects a negative horizontal and positive vertical sync; reduced
            // blanking expects the reverse.
            Assert.Equal((hPolarity, vPolarity), (r.HSyncPolarity, r.VSyncPolarity));
            Assert.Equal("16:9", r.Aspect);
        }

        [Fact]
        public void ResolutionReadsItsTableLinesBack()
        {
            var r = new Resolution { Number = 1000 };
            // The list ends with an unknown property and a second HActive whose value is not a
            // number. The asserts expect both to be passed over without errors, with HActive
            // keeping 1920.
            foreach (var line in new[]
            {
                "Resolutions.Resolution1000.Name = Lobby 1080i",
                "Resolutions.Resolution1000.PixelClock = 74250000",
                "Resolutions.Resolution1000.HActive = 1920",
                "Resolutions.Resolution1000.HFrontPorch = 88",
                "Resolutions.Resolution1000.HSyncPulse = 44",
                "Resolutions.Resolution1000.HBackPorch = 148",
                "Resolutions.Resolution1000.VActive = 1080",
                "Resolutions.Resolution1000.VFrontPorch = 5",
                "Resolutions.Resolution1000.VSyncPulse = 10",
                "Resolutions.Resolution1000.VBackPorch = 30",
                "Resolutions.Resolution1000.HSyncPolarity = Hi",
                "Resolutions.Resolution1000.VSyncPolarity = NEGATIVE",
                "Resolutions.Resolution1000.ScanType = Interlaced",
                "Resolutions.Resolution1000.Aspect = 16:9",
                "Resolutions.Resolution1000.CEAID = 5",
                "Resolutions.Resolution1000.Unknown = 7",
                "Resolutions.Resolution1000.HActive = wide",
            })
            {
                r.SetProperty(line);
            }

            Assert.Equal("Lobby 1080i", r.Name);
            // The table line gives the clock in hertz while the property holds megahertz, so
            // 74250000 becomes 74.25.
            Assert.Equal(74.25M, r.PixelClock);
            Assert.Equal((1920, 88, 44, 148), (r.HActive, r.HorizontalFrontPorch, r.HorizontalSyncPulse, r.HorizontalBackPorch));
            Assert.Equal((1080, 5, 10, 30), (r.VActive, r.VerticalFrontPorch, r.VerticalSyncPulse, r.VerticalBackPorch));
            // Polarity words are read loosely: "Hi" gives Positive and "NEGATIVE" gives Negative.
            Assert.Equal((SyncPolarity.Positive, SyncPolarity.Negative), (r.HSyncPolarity, r.VSyncPolarity));
            Assert.True(r.IsInterlaced);
            Assert.Equal(("16:9", 5), (r.Aspect, r.CEAID));
            Assert.False(r.HasErrors);
        }

        /// <summary>
        /// Both rows have a horizontal total of 1920+148+44+88 = 2200 and a vertical total of 1125.
        /// 148.5 MHz / (2200 x 1125) = 60 and 74.25 MHz / (2200 x 1125) = 30, so the interlaced row
        /// expects the frame rate, not a field rate of 60.
        /// </summary>
        [Theory]
        [InlineData("1920x1080p60-CE16", 148.5, 36, 5, 4, ScanTypes.Progressive, 60)]
        [InlineData("1920x1080i60-CE05", 74.25, 30, 10, 5, ScanTypes.Interlaced, 30)]
        public void VerticalFrequencyIsTheFrameRate(string name, double clock, int vBack, int vSync, int vFront, ScanTypes scanType, double frameRate)
        {
            // As the porches read back in the editing tests show, the constructor takes each
            // direction as active, back porch, sync pulse, front porch.
            var r = new Resolution(name, (decimal)clock, 1920, 148, 44, 88, 1080, vBack, vSync, vFront,
                SyncPolarity.POSITIVE, SyncPolarity.POSITIVE, scanType, 1000, 16, "16:9", true);

            // The comparison is to six decimal places, so both ratios must come out exact.
            Assert.Equal(frameRate, r.VerticalFrequency, 6);
        }

        [Fact]
        public void TimingWithoutSizeOrClockIsInError()
        {
            var r = new Resolution("640x480p60-DM04", 25.175M, 640, 48, 96, 16, 480, 33, 2, 10, SyncPolarity.Low, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true);
            Assert.False(r.HasErrors);

            // Setting the properties alone raises the errors; no separate validation call is made.
            r.PixelClock = 0;
            r.VActive = -1;

            Assert.True(r.HasErrors);
            // The messages come back joined by Environment.NewLine, with the height message before
            // the clock message even though the clock was set first.
            Assert.Equal(new[] { "The active height must be more than 0.", "The pixel clock must be more than 0." }, r.CurrentErrors.Split(System.Environment.NewLine));
            // Errors are kept per property, so HActive, which was left valid, has none.
            Assert.Empty(r.GetErrors(nameof(Resolution.HActive)));
        }
    }
}
