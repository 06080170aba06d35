/*
 * Drives the app end to end through the same typed commands a person gives the phone and checks
 * the text that comes back. Each test opens a PhoneRun on a data directory from NewDataDir. It
 * feeds that run battery, bond, pack, touch, tap, wait and screen commands and searches the
 * returned text, taking single screen lines with Line. Waits give the app's timers and background
 * passes time to act before a screen is read. Only the restart test reuses a directory, so that
 * the saved thresholds carry over to a second run.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Dratazo.Tests
{
    /// <summary>Each job as a person does it on the phone; a slider 180 high maps Y to 100 - Y * 100 / 180.</summary>
    [Collection("phone")]
    public class JobTests
    {
        /// <summary>Phone at 40 %, sliders d 20 / m 80, the pack bonded at that level, then the logo tapped.</summary>
        static string[] ConnectedAt(int packLevel) => new[]
        {
            "battery 40 none discharging", "bond DRATAZO_PACK", "pack " + packLevel + " idle",
            "touch dSlider 25 144", "touch mSlider 25 36", "tap dojaicon", "wait 5",
        };

        /// <summary>
        /// The pattern needs the name and then a space at the start of a line, so Line(screen,
        /// "dLabel") takes the dLabel line and not the dLabel2 one; if no line matches, it gives an
        /// empty string and the Assert.Contains that follows fails.
        /// </summary>
        static string Line(string screen, string name) => Regex.Match(screen, "^" + name + " .*$", RegexOptions.Multiline).Value;

        /// <summary>
        /// A new data directory has no saved thresholds, so the labels show the defaults 100 and
        /// 00, and the phone's level of 40 is shown as " 40%".
        /// </summary>
        [Fact]
        public void StartShowsThePhonesLevelAndTheDefaultThresholds()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir());
            string screen = phone.Do("battery 40 none discharging", "wait 2", "screen");
            Assert.Contains("text \" 40%\" font neuropol.ttf", Line(screen, "mLabel"));
            Assert.Contains("\"ab 100% laden\"", Line(screen, "mLabel2"));
            Assert.Contains("\"bis 00% entladen\"", Line(screen, "dLabel2"));
            Assert.Contains("image DratazoLogoOff.png", Line(screen, "dojaicon"));
            Assert.Contains("wake locks held DrataZo_Tag", screen);
        }

        /// <summary>
        /// "battery 7 ac notcharging" goes through Phone.Battery as follows: the level is 7, "ac"
        /// parses case-insensitively as BatteryPlugged.Ac, and "notcharging", which is no plug
        /// name, becomes BatteryStatus.NotCharging. Being plugged alone gives the charging frame,
        /// even though the status is not charging, and "none" brings the plain frame back.
        /// </summary>
        [Fact]
        public void PhoneBatteryShowsTheChargingFrameWhilePlugged()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir());
            string screen = phone.Do("battery 7 ac notcharging", "wait 2", "screen");
            Assert.Contains("\" 07%\"", Line(screen, "mLabel"));
            Assert.Contains("frame_battery_charge.png", Line(screen, "mBatteryImage"));
            screen = phone.Do("battery 8 none discharging", "wait 2", "screen");
            Assert.Contains("frame_battery2.png", Line(screen, "mBatteryImage"));
            Assert.Contains("translationY 167.47", Line(screen, "mBatteryFill"));
        }

        /// <summary>
        /// Y 45 on the 180-high slider gives 100 - 45 * 100 / 180 = 75. The value and the label
        /// show 75, and the indicator's translationY is 45. "draws [1-9]" only asks that
        /// dBatteryFill was drawn at least once.
        /// </summary>
        [Fact]
        public void TouchingASliderSetsItsThresholdAndIndicator()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir());
            string screen = phone.Do("wait 1", "touch dSlider 25 45", "screen");
            Assert.Contains("value 75", Line(screen, "dSlider"));
            Assert.Contains("\"bis 75% entladen\"", Line(screen, "dLabel2"));
            Assert.Contains("translationY 45", Line(screen, "dBatteryFillIndicator"));
            Assert.Matches("draws [1-9]", Line(screen, "dBatteryFill"));
        }

        /// <summary>
        /// Y 144 and 36 give 100 - 80 = 20 and 100 - 20 = 80. After sleep and quit end the first
        /// run, a second run on the same directory must read both values back, in the Forms slider
        /// and in its native progress bar.
        /// </summary>
        [Fact]
        public void ThresholdsComeBackAfterSleepAndARestart()
        {
            string data = PhoneRun.NewDataDir();
            new PhoneRun(data).Do("wait 1", "touch dSlider 25 144", "touch mSlider 25 36", "sleep", "quit");
            using var restarted = new PhoneRun(data);
            string screen = restarted.Do("wait 2", "screen");
            Assert.Contains("\"bis 20% entladen\"", Line(screen, "dLabel2"));
            Assert.Contains("\"ab 80% laden\"", Line(screen, "mLabel2"));
            Assert.Contains("value 20 native 20", Line(screen, "dSlider"));
        }

        /// <summary>
        /// Both screens follow the same 2 s wait. While paused, the label must keep 40 even though
        /// the handset reports 60; after resume, the next update shows 60.
        /// </summary>
        [Fact]
        public void SleepPausesTheUpdatesAndResumeRestartsThem()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir());
            phone.Do("battery 40 none discharging", "wait 2", "sleep", "battery 60 none discharging", "wait 2");
            Assert.Contains("\" 40%\"", Line(phone.Do("screen"), "mLabel"));
            Assert.Contains("\" 60%\"", Line(phone.Do("resume", "wait 2", "screen"), "mLabel"));
        }

        /// <summary>
        /// Length prints star sizes as the value and "*" and fixed sizes as the bare number. So 640
        /// x 360 must give three rows around the 180 slider row and five columns, and turning back
        /// to 360 x 640 must rebuild seven rows and one column.
        /// </summary>
        [Fact]
        public void RotatingRebuildsTheGrid()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir());
            Assert.Contains("innerGrid rows 10*,180,10* columns 10*,240,80,240,10*", phone.Do("wait 1", "rotate 640 360", "screen"));
            Assert.Contains("innerGrid rows 30,180,30,80,30,180,30 columns 320", phone.Do("rotate 360 640", "screen"));
        }

        /// <summary>
        /// The Shop check ends in a newline, with any carriage return removed, so the opened
        /// address must end right at the slash and not run on into a longer path.
        /// </summary>
        [Fact]
        public void TheMasterButtonsOpenTheirAddresses()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir());
            Assert.Contains("opened https://www.shop.example/agb", phone.Do("wait 1", "tap AGB"));
            Assert.Contains("opened https://www.shop.example/\n", phone.Do("tap Shop").Replace("\r", ""));
        }

        /// <summary>
        /// After ConnectedAt(55), dLabel shows the pack's " 55%", not the phone's 40, and exactly
        /// one service and one receiver are running.
        /// </summary>
        [Fact]
        public void ConnectingReadsThePackAndStartsCharging()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir());
            string shown = phone.Do(ConnectedAt(55));
            string screen = phone.Do("wait 1", "screen");
            Assert.Contains("pack: written \"on\"", shown);
            Assert.Contains("alert Verbunden: DrataZo-App ist mit DrataZo-Pack verbunden. [Ok]", screen);
            Assert.Contains("\" 55%\"", Line(screen, "dLabel"));
            Assert.Contains("image DratazoLogoOn.png", Line(screen, "dojaicon"));
            Assert.Contains("frame_battery_charge.png", Line(screen, "mBatteryImage"));
            Assert.Contains("notifications 0 DrataZo: DrataZo App aktiv", screen);
            Assert.Contains("services BackgroundBLEUpdateService; receivers 1", screen);

            // No pack bonded: each try gives up after 10 s, the code's alert says so, and a later tap connects.
            // The service's first pass may start one more try, so the tap waits until that has ended too.
            using var alone = new PhoneRun(PhoneRun.NewDataDir());
            screen = alone.Do("tap dojaicon", "wait 34", "screen");
            Assert.Contains("alert Getrennt: DrataZo-App konnte sich nicht verbinden. [Ok]", screen);
            Assert.Contains("image DratazoLogoOff.png", Line(screen, "dojaicon"));
            screen = alone.Do("bond DRATAZO_PACK", "pack 55 idle", "tap dojaicon", "wait 4", "screen");
            Assert.Contains("alert Verbunden: DrataZo-App ist mit DrataZo-Pack verbunden. [Ok]", screen);
        }

        [Fact]
        public void DisconnectingStopsChargingAndTheService()
        {
            // A pass every 4 s, so the tap falls between two: a pass that is reading when the link is
            // dropped shows the pack's level again after the reset.
            using var phone = new PhoneRun(PhoneRun.NewDataDir(), backgroundUpdateTime: 4000);
            phone.Do(ConnectedAt(55));
            string shown = phone.Do("wait 1", "tap dojaicon", "wait 4", "screen");
            Assert.Contains("pack: written \"off\"", shown);
            Assert.Contains("alert Getrennt: DrataZo-App nicht mehr verbunden. [Ok]", shown);
            Assert.Contains("\" 00%\"", Line(shown, "dLabel"));
            Assert.Contains("image DratazoLogoOff.png", Line(shown, "dojaicon"));
            Assert.Contains("notifications none", shown);
            Assert.Contains("services ; receivers 0; gatt clients 0", shown);
        }

        /// <summary>
        /// A pack at 3 % still links, as the Verbunden alert shows, but nothing may write "on" to
        /// it, and dLabel shows " 00%" instead of 3.
        /// </summary>
        [Fact]
        public void AnEmptyPackIsReportedAndNotUsed()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir());
            string shown = phone.Do(ConnectedAt(3)) + phone.Do("screen");
            Assert.Contains("alert Verbunden: DrataZo-Pack ist leer, bitte aufladen! [Ok]", shown);
            Assert.Contains("\" 00%\"", Line(shown, "dLabel"));
            Assert.DoesNotContain("written \"on\"", shown);
        }

        /// <summary>
        /// With a pass every second, wait 3 gives several passes after the pack falls to 12, which
        /// is below the d slider's 20 from ConnectedAt. "charging" sets the pack's own charger, and
        /// the checks want "off" written and the pack's charging frame shown.
        /// </summary>
        [Fact]
        public void BackgroundPassesSwitchChargingByTheSliders()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir(), backgroundUpdateTime: 1000);
            Assert.Contains("pack: written \"on\"", phone.Do(ConnectedAt(55)));
            string shown = phone.Do("pack 12 charging", "wait 3", "screen");
            Assert.Contains("pack: written \"off\"", shown);
            Assert.Contains("\" 12%\"", Line(shown, "dLabel"));
            Assert.Contains("frame_dojapack_charge.png", Line(shown, "dBatteryImage"));
        }

        /// <summary>
        /// After bluetooth comes back on, level 70 must come through without a tap, and the counts
        /// must stay at one receiver and one GATT client.
        /// </summary>
        [Fact]
        public void ALostLinkIsReportedAndReconnected()
        {
            using var phone = new PhoneRun(PhoneRun.NewDataDir(), backgroundUpdateTime: 1000);
            phone.Do(ConnectedAt(55));
            Assert.Contains("alert Bluetooth: Bitte prüfe Deine Bluetooth Einstellungen [Ok]", phone.Do("bluetooth off", "wait 3"));
            string shown = phone.Do("pack 70 idle", "bluetooth on", "wait 5", "screen");
            Assert.Contains("\" 70%\"", Line(shown, "dLabel"));
            Assert.Contains("services BackgroundBLEUpdateService; receivers 1; gatt clients 1", shown);

            // The user taps the logo to reconnect: the dropped link's receiver and client are not kept.
            using var tapped = new PhoneRun(PhoneRun.NewDataDir());
            tapped.Do(ConnectedAt(55));
            shown = tapped.Do("bluetooth off", "wait 1", "bluetooth on", "tap dojaicon", "wait 5", "screen");
            Assert.Contains("alert Verbunden: DrataZo-App ist mit DrataZo-Pack verbunden. [Ok]", shown);
            Assert.Contains("receivers 1; gatt clients 1", shown);
        }
    }
}
