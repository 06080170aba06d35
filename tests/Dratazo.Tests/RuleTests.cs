/*
 * Unit tests for the app's display and input rules: how DataBinding clamps and formats battery
 * values and deduplicates change events, how ImageResourceExtension finds images in the app
 * assembly, how the phone's battery readings map to the app's status and power source, and how
 * VerticalSlider turns touch positions into progress. Each test builds its own objects, except the
 * battery theory, which sets static Handset values.
 */
using System.Collections.Generic;
using Android.OS;
using Dratazo.Databindings;
using Dratazo.Droid;
using Xamarin.Forms;
using Xunit;

namespace Dratazo.Tests
{
    public class RuleTests
    {
        [Fact]
        public void PackValuesOfFiveOrLessCountAsEmpty()
        {
            // Pack values of 5 or less are stored as 0, so 4 reads back as 0 and formats as "
            // 00%", while 6 is kept.
            var data = new DataBinding();
            data.DratazoPackBatteryValue = 4;
            Assert.Equal(0, data.DratazoPackBatteryValue);
            Assert.Equal(" 00%", data.DratazoPackBatteryValueString);
            data.DratazoPackBatteryValue = 6;
            Assert.Equal(" 06%", data.DratazoPackBatteryValueString);
        }

        [Fact]
        public void PhoneValuePadsToTwoDigitsAndClampsOnRead()
        {
            // Clamping applies only to the numeric getter: 130 reads as 100, but the string is
            // built from the stored 130.
            var data = new DataBinding();
            data.MobileBatteryValue = 7;
            Assert.Equal(" 07%", data.MobileBatteryValueString);
            data.MobileBatteryValue = 130;
            Assert.Equal(100, data.MobileBatteryValue);
            Assert.Equal(" 130%", data.MobileBatteryValueString);
        }

        [Fact]
        public void SettingTheSameValueTwiceRaisesOneEvent()
        {
            // A second assignment of an equal string must not raise PropertyChanged, so the list
            // holds one name.
            var data = new DataBinding();
            var changed = new List<string>();
            data.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            data.dSliderTextBinding = "bis 20% entladen";
            data.dSliderTextBinding = "bis 20% entladen";
            Assert.Equal(new[] { "dSliderTextBinding" }, changed);
        }

        [Fact]
        public async System.Threading.Tasks.Task ImageResourceResolvesInTheAppsOwnAssembly()
        {
            // With no Source set, ProvideValue returns null instead of an image source.
            Assert.Null(new ImageResourceExtension().ProvideValue(null));

            // Any manifest resource name from the app assembly works here, since the check is only
            // that the stream opens.
            string xaml = typeof(MainPage).Assembly.GetManifestResourceNames()[0];
            var source = (StreamImageSource)new ImageResourceExtension { Source = xaml }.ProvideValue(null);
            using (var stream = await source.Stream(default))
                Assert.NotNull(stream);
        }

        [Theory]
        [InlineData((BatteryPlugged)0, Android.OS.BatteryStatus.Charging, Dratazo.BatteryStatus.Charging, PowerSource.Battery)]
        [InlineData((BatteryPlugged)0, Android.OS.BatteryStatus.Discharging, Dratazo.BatteryStatus.Discharging, PowerSource.Battery)]
        [InlineData((BatteryPlugged)0, Android.OS.BatteryStatus.Full, Dratazo.BatteryStatus.Full, PowerSource.Battery)]
        [InlineData((BatteryPlugged)0, Android.OS.BatteryStatus.NotCharging, Dratazo.BatteryStatus.NotCharging, PowerSource.Battery)]
        [InlineData((BatteryPlugged)0, Android.OS.BatteryStatus.Unknown, Dratazo.BatteryStatus.Unknown, PowerSource.Battery)]
        [InlineData(BatteryPlugged.Ac, Android.OS.BatteryStatus.Full, Dratazo.BatteryStatus.Charging, PowerSource.Ac)]
        [InlineData(BatteryPlugged.Usb, Android.OS.BatteryStatus.Discharging, Dratazo.BatteryStatus.Charging, PowerSource.Usb)]
        [InlineData(BatteryPlugged.Wireless, Android.OS.BatteryStatus.NotCharging, Dratazo.BatteryStatus.Charging, PowerSource.Wireless)]
        public void PhoneBatteryStatusAndPowerSource(BatteryPlugged plugged, Android.OS.BatteryStatus status, Dratazo.BatteryStatus expected, PowerSource source)
        {
            // The Handset values are static, so the lock keeps other code that locks the same type
            // from changing them between the setup and the asserts.
            lock (typeof(Handset))
            {
                Handset.BatteryPlugged = plugged;
                Handset.BatteryStatus = status;
                Handset.BatteryLevel = 45;
                // Unplugged, the phone's status passes through and the source is Battery; plugged
                // in by any means, the status is Charging whatever the phone reports, and the
                // source follows the plug type.
                var battery = new BatteryImplementation();
                Assert.Equal(expected, battery.Status);
                Assert.Equal(source, battery.PowerSource);
                Assert.Equal(45, battery.RemainingChargePercent);
            }
        }

        [Fact]
        public void VerticalSliderMapsTouchesFromTheTopAndClampsToItsRange()
        {
            var slider = new VerticalSlider(Android.App.Application.Context);
            // Gives the slider a 50 by 180 area so positions can be turned into fractions.
            slider.Layout(0, 0, 50, 180);
            // A touch at y 45 is a quarter of the way down from the top, giving 75.
            Assert.Equal(75, slider.CalcProgress(true, true, new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, 25, 45)));
            slider.Orientation = CustomSliderFromView.eOrientation.HorizontalRightToLeft;
            // Right to left, x 10 is a fifth of the width 50, giving 80.
            Assert.Equal(80, slider.CalcProgress(true, true, new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, 10, 45)));
            slider.Orientation = CustomSliderFromView.eOrientation.HorizontalLeftToRight;
            Assert.Equal(25, slider.CalcProgress(true, true, new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, 10, 45)));
            slider.Orientation = CustomSliderFromView.eOrientation.VerticalUp;

            // A touch above the top edge is clamped to 100.
            slider.OnTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, 25, -18));
            Assert.Equal(100, slider.Progress);
            slider.Min = 10;
            // After Min becomes 10, a touch at the bottom edge clamps to Min, not 0.
            slider.OnTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, 25, 180));
            Assert.Equal(10, slider.Progress);

            slider.Enabled = false;
            // A disabled slider returns false and keeps its progress.
            Assert.False(slider.OnTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, 25, 90)));
            Assert.Equal(10, slider.Progress);
        }
    }
}
