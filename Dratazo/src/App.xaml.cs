/*
 * Connects the single MainPage to the Xamarin.Forms app lifecycle. The constructor installs the
 * page, seeds and loads the stored slider and pack-battery settings, then starts the page's
 * condition-check routine. Start and resume reload the settings, check the icon and restart UI
 * updates; sleep pauses updates and saves page data into the application properties.
 */
using System;

using Xamarin.Forms;

namespace Dratazo
{
    public class App : Application
    {
        MainPage MPage;
        public App()
        {
            // The page is kept in a typed field so that lifecycle handlers can call its methods
            // without casting Application.MainPage.
            MPage = new MainPage();
            MainPage = MPage;

            // This must follow the assignment to MPage, because it ends by calling
            // MPage.LoadStoredProperties.
            InitSliderSettings();

            MPage.StartLoadingConditionCheckUpdateRoutine();

        }

        protected override void OnStart() 
        {
            InitSliderSettings();
            MPage.CheckDratazoIcon();
            MPage.StartUpdateUIAsync();
        }

        protected override void OnSleep() 
        {
            MPage.PauseUpdateUiAsync();
            MPage.SaveDataInCurrentProperties();
            MPage.TASKForceChargeOnOff(true);
            MPage.PauseUpdateUiAsync();
        }

        protected override void OnResume() 
        {
            InitSliderSettings();
            MPage.CheckDratazoIcon();
            MPage.StartUpdateUIAsync();
        }

        /// <summary>
        /// Adds a default only when a key is missing, so values saved on earlier runs are never
        /// overwritten.
        /// </summary>
        protected void InitSliderSettings() 
        {
            object dSliderValue;
            Current.Properties.TryGetValue("SliderValue_DP", out dSliderValue);
            if (!Current.Properties.ContainsKey("SliderValue_DP"))
            {
                Current.Properties.Add("SliderValue_DP", 0);
            }
                
            object mSliderValue;
            Current.Properties.TryGetValue("SliderValue_MP", out mSliderValue);
            if (!Current.Properties.ContainsKey("SliderValue_MP"))
            {
                Current.Properties.Add("SliderValue_MP", 100);
            }

            object dratazoPackBatteryValue;
            Current.Properties.TryGetValue("DratazoPackBatteryValue", out dratazoPackBatteryValue);
            if (!Current.Properties.ContainsKey("DratazoPackBatteryValue"))
            {
                Current.Properties.Add("DratazoPackBatteryValue", 0);
            }

			// Convert.ToInt32 turns a null object into 0.
			MPage.LoadStoredProperties(Convert.ToInt32(dSliderValue), Convert.ToInt32(mSliderValue), Convert.ToInt32(dratazoPackBatteryValue));
        }
    }
}
