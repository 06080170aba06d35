/*
 * Runs the main screen that ties the phone's battery to an external battery pack reached through
 * the IBth Bluetooth service, and switches the pack's charging on or off according to two sliders.
 * Readings from IBth and IBattery are written into the shared DataBinding instance, and its
 * PropertyChanged event redraws fill levels, slider markers and charging frames. Polling comes
 * from a one-second Device timer and from the "UpdateId" MessagingCenter message; the message path
 * reads the pack, then CheckSliderCondition decides whether to send start or stop charging.
 * Connection state travels as the strings "true" and "false", and slider positions plus the pack
 * level are kept in Application.Current.Properties.
 */
using System;
using System.Threading.Tasks;
using Dratazo.Databindings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dratazo
{
	// --------------------------------------------------------------------
	// --------------------------------------------------------------------
	// --------------------------------------------------------------------
	// Page Main Code
    public partial class MainPage : MasterDetailPage
    {
		// ----------------------------------------------------------------
		// ----------------------------------------------------------------
		// ---                                                          ---
		// ---   Variable Declaration                                   ---
		// ---                                                          ---
		// ----------------------------------------------------------------
		// ----------------------------------------------------------------

		public static MainPage thisMPage;

		/// <summary>
		/// Holds only the task of the latest alert; each new alert replaces it and nothing awaits
		/// it.
		/// </summary>
		protected Task AlertTask;
		/// <summary>
		/// Last string returned by IBth.Connected(), refreshed by OnReadConnection; it starts as
		/// "false" until the first read.
		/// </summary>
		protected string ConnectedStatus = "false";
		public bool UpdateTimer = false;
		public bool TimerFastUpdate = true;
		/// <summary>
		/// Gate for the one-second timer callback: the timer keeps firing, but its body is skipped
		/// while this is false.
		/// </summary>
		public bool UpdateUIAsync = true;

		/// <summary>
		/// Single binding context for the XAML; every PropertyChanged it raises ends in
		/// UpdateSlidersAndBoxViews.
		/// </summary>
		public DataBinding _BindData = new DataBinding();

		/// <summary>
		/// The logo's connection look is judged by which of these two instances dojaicon.Source
		/// holds, so Source must always be set to these exact objects.
		/// </summary>
		private ImageSource OnIcon;
		private ImageSource OffIcon;
        /// <summary>
        /// m* are the phone frames and d* the pack frames; UpdateChargingPicture compares Source
        /// against them by reference.
        /// </summary>
        private ImageSource mBattery;
        private ImageSource mBatteryCharging;
        private ImageSource dBattery;
        private ImageSource dBatteryCharging;

		/// <summary>
		/// Resolved once when the page is built; the timer checks it for null before reading it.
		/// </summary>
		IBattery MobileBatteryInterface = DependencyService.Get<IBattery>();

        /// <summary>
        /// Records the last command sent from CheckSliderCondition: true after start charging,
        /// false after stop. Starting as true means the first pass through the stop branch always
        /// sends a stop.
        /// </summary>
        private bool CheckChargedIsOffline = true;

		// ----------------------------------------------------------------
		// ----------------------------------------------------------------
		// ---                                                          ---
		// ---   Page Constructor                                       ---
		// ---                                                          ---
		// ----------------------------------------------------------------
		// ----------------------------------------------------------------

        public MainPage()
        {
			// Must run first, because every named element used below (dojaicon, sliders, images)
			// is created here.
			InitializeComponent();

			// Each image is created once so the later reference comparisons against these fields
			// work.
			OnIcon = ImageSource.FromFile ("DratazoLogoOn.png");
			OffIcon = ImageSource.FromFile ("DratazoLogoOff.png");
            mBattery = ImageSource.FromFile("frame_battery2.png");
            mBatteryCharging = ImageSource.FromFile("frame_battery_charge.png");
            dBattery = ImageSource.FromFile("frame_dojapack2.png");
            dBatteryCharging = ImageSource.FromFile("frame_dojapack_charge.png");

			BindingContext = _BindData;

            // Initial connection state.
            dojaicon.Source = OffIcon;

			// Set Events on Logo
			var tapGestureRecognizer = new TapGestureRecognizer();
			// A tap on the logo toggles between connecting and disconnecting.
			tapGestureRecognizer.Tapped += OnDratazoIconClicked;
			dojaicon.GestureRecognizers.Add (tapGestureRecognizer);

			// Set Event is Page appearing and on longer size alloc
			this.LayoutChanged += OnLayoutHasChanged;
			// Appearing and LayoutChanged both redraw, because marker and fill positions depend on
			// image heights that exist only after layout.
			this.Appearing += OnPageBecomesVisible;
            _BindData.PropertyChanged += OnBindDataChanged;
            
            // Set last, so the static reference used for alerts points to a fully built page;
            // alerts always go to the most recently constructed page.
            thisMPage = this;
        }

		/// <summary>
		/// Each call registers another timer, and none is ever removed, so calling this twice gives
		/// two ticks per second.
		/// </summary>
		public void StartUpdateUIAsync()
		{
			UpdateUIAsync = true;
			Device.StartTimer (TimeSpan.FromSeconds(1), () => 
			{
				if (UpdateUIAsync) {
					// Flipping the flag changes a bound value on every tick.
					_BindData.UIUpdateAsync = ! _BindData.UIUpdateAsync;

					// Update Charging State in UI
					UpdateChargingPicture ();
					// The phone percentage and charging status are copied each second, so
					// CheckSliderCondition sees fresh phone values.
					if (MobileBatteryInterface != null) {
						_BindData.MobileBatteryValue = MobileBatteryInterface.RemainingChargePercent;
						_BindData.MobileBatteryIsCharging = MobileBatteryInterface.Status;
					}
				}
				// Returning true keeps the timer repeating; it can only be gated through
				// UpdateUIAsync.
				return true;
			});
		}

		/// <summary>
		/// Only gates the timer; the registered timer stays alive.
		/// </summary>
		public void PauseUpdateUiAsync()
		{
			UpdateUIAsync = false;
		}

		/// <summary>
		/// Any connection string other than exactly "false" takes the disconnect branch. The icon
		/// changes before the connection attempt finishes, and because OnConnectAndUpdate is async
		/// void, the save runs as soon as it first yields.
		/// </summary>
		private void OnDratazoIconClicked(object sender, EventArgs args)
		{
			if(OnReadConnection( "OnDratazoIconClicked") == "false" )
			{
				dojaicon.WidthRequest = 150;
				dojaicon.HeightRequest = 150;
				dojaicon.Source = OnIcon;
				OnConnectAndUpdate ();
				SaveDataInCurrentProperties ();
			}
			else
			{
				dojaicon.WidthRequest = 150;
				dojaicon.HeightRequest = 150;
				dojaicon.Source = OffIcon;
				// Forced, so the disconnect proceeds even while another Bluetooth request is
				// flagged as running.
				OnDisconnect (true);
				SaveDataInCurrentProperties ();
			}
		}

		/// <summary>
		/// Re-syncs the logo with the real connection. It is posted to the main thread because
		/// AutoUpdateChargingAndBatteryValues calls it from a thread-pool task. Only exactly "true"
		/// shows the on icon.
		/// </summary>
		public void CheckDratazoIcon()
		{
			Device.BeginInvokeOnMainThread (() => {
				if(OnReadConnection( "OnDratazoIconClicked") == "true" )
				{
					dojaicon.WidthRequest = 150;
					dojaicon.HeightRequest = 150;
					dojaicon.Source = OnIcon;
				}
				else
				{
					dojaicon.WidthRequest = 150;
					dojaicon.HeightRequest = 150;
					dojaicon.Source = OffIcon;
				}
			});
		}

		/// <summary>
		/// When the link is idle, connects, refreshes ConnectedStatus and force-reads the pack
		/// values, then picks an alert from the pack level. If the level is above 0, it reports
		/// connected. If the connection is "false" and the level is 0 or less, it reports failure
		/// and resets the logo. Otherwise it reports that the pack is empty, e.g. connected with a
		/// level of 0.
		/// </summary>
		public async void OnConnectAndUpdate()
		{
			if(DependencyService.Get<IBth>().NoRequestRunningYouAreAllowedToSendANewOne())
			{
				await DependencyService.Get<IBth> ().Connect ("DRATAZO_PACK");
				OnReadConnection("OnConnectAndUpdate");
				// Forced so both pack reads run even though the connect request may still be
				// flagged as running.
				await AutoUpdateChargingAndBatteryValues(true); 

				string connectionStatus = DependencyService.Get<IBth> ().Connected ();

                if ((_BindData.DratazoPackBatteryValue > 0))
                {
                    DisplaySafeAlertOnUIThread("Verbunden", "DrataZo-App ist mit DrataZo-Pack verbunden.", "Ok");
                }
                else if ((connectionStatus == "false") && (_BindData.DratazoPackBatteryValue <= 0))
                {
                    DisplaySafeAlertOnUIThread("Getrennt", "DrataZo-App konnte sich nicht verbinden.", "Ok");
                    CheckDratazoIcon();

                }
                else
                {
                    DisplaySafeAlertOnUIThread("Verbunden", "DrataZo-Pack ist leer, bitte aufladen!", "Ok");
                } 



            }
			else
			{
				DisplaySafeAlertOnUIThread("Error", "Bluetooth Verbindung ist beschäftigt.", "Ok");
 			}

		}

		/// <summary>
		/// Silent variant used by OnChargeON; does nothing while another request is running.
		/// </summary>
		public async void OnConnect()
		{
			if(DependencyService.Get<IBth>().NoRequestRunningYouAreAllowedToSendANewOne())
			{
				await DependencyService.Get<IBth> ().Connect ("DRATAZO_PACK");
				OnReadConnection("OnConnect");
			}
		}

		/// <summary>
		/// The non-short-circuit | still evaluates the idle check when _Force is true. A success
		/// clears the pack values, so the fill shows 0 and the charging frame switches off.
		/// </summary>
		public async void OnDisconnect(bool _Force)
		{
			if (DependencyService.Get<IBth> ().Connected () == "true") 
			{
				if(DependencyService.Get<IBth>().NoRequestRunningYouAreAllowedToSendANewOne()  | _Force)
				{
					await DependencyService.Get<IBth>().Disconnect ();
					OnReadConnection("OnDisconnect");

					_BindData.DratazoPackLoading = "false";
					_BindData.DratazoPackBatteryValue = 0;

					DisplaySafeAlertOnUIThread( "Getrennt" , "DrataZo-App nicht mehr verbunden.", "Ok");
				}
				else
				{
					DisplaySafeAlertOnUIThread( "Error" , "Bluetooth Verbindung ist beschäftigt.", "Ok");
				}
			}
			else
			{
				DisplaySafeAlertOnUIThread("Error", "DrataZo-App is not connected with DrataZo-Pack.", "Ok");
			}
		}

		/// <summary>
		/// Callers compare the result with "true" or "false"; the argument does not affect the
		/// result.
		/// </summary>
		public string OnReadConnection(string _Caller)
		{
			ConnectedStatus = DependencyService.Get<IBth> ().Connected ();
			return ConnectedStatus;
		}

		/// <summary>
		/// Runs when the pack is connected and the link is idle or the update is forced. It sends
		/// the request and waits for it, then copies the value the service now holds into the
		/// binding.
		/// </summary>
		public async Task OnReadPackBattery(bool _ForceUpdate)
		{
			if((DependencyService.Get<IBth>().Connected() == "true") && 
				(DependencyService.Get<IBth>().NoRequestRunningYouAreAllowedToSendANewOne() | _ForceUpdate)==true)
			{
				await DependencyService.Get<IBth> ().RequestDrataZoBattery ();
				_BindData.DratazoPackBatteryValue = DependencyService.Get<IBth> ().DrataZoBatteryValue ();
			}
		}

		/// <summary>
		/// Same gate as OnReadPackBattery; the stored charging value is the string "true" or
		/// "false" that UpdateChargingPicture compares.
		/// </summary>
		public async Task OnReadPackCharge(bool _ForceUpdate)
		{
			if(((DependencyService.Get<IBth>().Connected() == "true") &&
				(DependencyService.Get<IBth>().NoRequestRunningYouAreAllowedToSendANewOne() | _ForceUpdate) == true
				  ))
			{
				await DependencyService.Get<IBth> ().IsChargingSelf ();

				_BindData.DratazoPackLoading = DependencyService.Get<IBth> ().IsChargingSelfValue ();
			}
		}

		/// <summary>
		/// Posts the alert to the main thread through the static page reference and returns without
		/// waiting for the user to dismiss it.
		/// </summary>
		public void DisplaySafeAlertOnUIThread(string _Header , string _Body, string _Button)
		{
			Device.BeginInvokeOnMainThread (() => {
				AlertTask = thisMPage.DisplayAlert(_Header , _Body, _Button);
			});
		}

		/// <summary>
		/// While connected, starting needs an idle link and a pack level above 2. While
		/// disconnected, it only fires off OnConnect without awaiting it, so this call sends no
		/// start.
		/// </summary>
		public async Task OnChargeON()
		{
			if(DependencyService.Get<IBth>().Connected() == "true")
			{
				if(DependencyService.Get<IBth>().NoRequestRunningYouAreAllowedToSendANewOne() 
					&& (_BindData.DratazoPackBatteryValue>2))
				{
					await DependencyService.Get<IBth> ().StartCharging ();
				}
			}
			else
			{
				OnConnect ();
			}
		}

		/// <summary>
		/// Stop is sent only when connected and idle; otherwise the call does nothing.
		/// </summary>
		public async Task OnChargeOFF()
		{
			if (DependencyService.Get<IBth> ().Connected () == "true" && DependencyService.Get<IBth> ().NoRequestRunningYouAreAllowedToSendANewOne()) {
				await DependencyService.Get<IBth> ().StopCharging ();
			}
		}

		private void OnBindDataChanged(Object _Sender, EventArgs _Eargs)
		{
			UpdateSlidersAndBoxViews ();
		}

		private void OnPageBecomesVisible(Object _Sender, EventArgs _Eargs)
		{
			UpdateSlidersAndBoxViews ();
		}

		private void OnLayoutHasChanged(Object _Sender, EventArgs _Eargs)
		{
			UpdateSlidersAndBoxViews ();
		}

        private void OnAGBClicked(Object _Sender, EventArgs _Eargs)
        {
            Device.OpenUri(new System.Uri("https://www.shop.example/agb"));
        }



        private void OnSHOPClicked(Object _Sender, EventArgs _Eargs)
        {
            Device.OpenUri(new System.Uri("https://www.shop.example/"));
        }

        /// <summary>
        /// The order is data-driven fills first, then slider markers, then frame pictures. Each
        /// step returns early while image heights are still -1 before the first layout.
        /// </summary>
        public void UpdateSlidersAndBoxViews()
        {			
			UpdateDratazoPackBatteryFill();
			UpdateMobileBatteryFill ();

			mSliderFunc ();
			dSliderFunc ();

			UpdateChargingPicture ();

		}

		/// <summary>
		/// Reads the phone level once so the fill is right before the first background update
		/// arrives.
		/// </summary>
		public void StartLoadingConditionCheckUpdateRoutine()
		{
			// read initial battery state
			_BindData.MobileBatteryValue = MobileBatteryInterface.RemainingChargePercent;

			SubscribeAutoUpdateBackgroundFunction ();
		}

		public void SubscribeAutoUpdateBackgroundFunction()
		{
			// The handler fires whenever App sends "UpdateId". Work is moved to the thread pool,
			// which is why the icon and alerts are posted back to the main thread.
			MessagingCenter.Subscribe<App> (Application.Current, "UpdateId", (App sender) =>
				{
					Task.Run(async () => 
						{
							await AutoUpdateChargingAndBatteryValues(false);
						});
				});
		}

		/// <summary>
		/// Three cases. Disconnected with the on icon means a connection is wanted, so it
		/// reconnects if the adapter is ready and alerts otherwise. Disconnected with the off icon
		/// only refreshes the phone value and the logo. Any other connection string refreshes phone
		/// and pack values, then runs the charging decision.
		/// </summary>
		public async Task AutoUpdateChargingAndBatteryValues(bool _ForceUpdate)
		{
			// Only exactly "false" counts as disconnected here; any other string takes the
			// connected branch.
			if (DependencyService.Get<IBth> ().Connected () == "false") {
				if (dojaicon.Source == OnIcon) {
					if (DependencyService.Get<IBth> ().BLEAdapterReady ()) {
						await DependencyService.Get<IBth> ().Disconnect ();
						await DependencyService.Get<IBth> ().Connect ("DRATAZO_PACK");
					} else {
						DisplaySafeAlertOnUIThread("Bluetooth", "Bitte prüfe Deine Bluetooth Einstellungen", "Ok");
					}
				} else {
					_BindData.UIUpdateAsync = !_BindData.UIUpdateAsync;
					_BindData.MobileBatteryValue = MobileBatteryInterface.RemainingChargePercent;

					CheckDratazoIcon ();
				}

			} else {
				// Read Mobile Battery and Charging Status
				_BindData.MobileBatteryValue = MobileBatteryInterface.RemainingChargePercent;

				// Read DRATAZO Pack Battery and Charging Status
				await OnReadPackBattery (_ForceUpdate);
				// Charge state is read after the battery level, and both come before
				// CheckSliderCondition so the decision uses fresh values.
				await OnReadPackCharge (_ForceUpdate);

				// Check if we need to write
				await CheckSliderCondition ();

				_BindData.UIUpdateAsync = ! _BindData.UIUpdateAsync;
			}

 		}

		/// <summary>
		/// Runs the charging decision once, outside the periodic update.
		/// </summary>
		public async Task TASKForceChargeOnOff(bool _ForceUpdate)
		{
            await CheckSliderCondition();
		}

		public void FastUpdate()
		{
			TimerFastUpdate = true;
		}


		public void SlowUpdate()
		{
			TimerFastUpdate = false;
		}

		public void StopLoadingConditionCheck()
		{
			UpdateTimer = false;
		}
        
        // ----------------------------------------------------------------
        // ----------------------------------------------------------------
        // ---                                                           ---
        // ---   SLIDER:   Dratazo Battery Slider                           ---
        // ---                                                           ---
        // ----------------------------------------------------------------
        // ----------------------------------------------------------------

        void dSlider_ValueChanged( System.Object _Sender, System.EventArgs _Eargs )
		{
			dSliderFunc();
		}

		/// <summary>
		/// "00" pads the label to two digits, e.g. 5 shows as "05".
		/// </summary>
		private void dSliderFunc()
		{
			_BindData.dSliderTextBinding = "bis " + dSlider.Value.ToString("00") + "% entladen";
			// The marker offset is (100 − v)/100·H + H·BatteryFillDelta·v/100. With H = 200, delta
			// = 0.1 and v = 30, that is 140 + 6 = 146, so a higher slider moves the marker up.
			double invert_slider_value = (100 - dSlider.Value);

			// A height of -1 means no layout has run yet.
			if (dBatteryImage.Height < 0)
				return;
			dBatteryFillIndicator.TranslationY =
				(invert_slider_value / 100) * dBatteryImage.Height + dBatteryImage.Height * _BindData.BatteryFillDelta * (dSlider.Value / 100);
			// The marker is 90% as wide as the fill element it overlays.
			dBatteryFillIndicator.WidthRequest = dBatteryFill.Width*0.9;


			// Saves on every call, including redraws triggered by binding changes, not only user
			// moves.
			SaveDataInCurrentProperties();
		}

		/// <summary>
		/// Charging is wanted while the pack is above its slider, the phone is below its slider and
		/// the pack is above 2%. It is not wanted once the pack reaches its slider or the phone
		/// reaches its slider.
		/// </summary>
		private async Task CheckSliderCondition()
		{
			if( OnReadConnection(" CheckSliderCondition()") == "false" ) {
				return;
			}

			// For example, dSlider 20, pack 60, mSlider 80 and phone 50 take this branch; a phone
			// at 85 goes to the next one. The final else is reached only when the pack is at or
			// below 2 while still above dSlider, e.g. dSlider 1 and pack 2.
			if((dSlider.Value < _BindData.DratazoPackBatteryValue) 
						&& (mSlider.Value > _BindData.MobileBatteryValue)
						&& (_BindData.DratazoPackBatteryValue >2 ) 
				) {

				// chargin should be running
				if (_BindData.MobileBatteryIsCharging != BatteryStatus.Charging || CheckChargedIsOffline == false) {
					// Sent when the phone does not report Charging, or when the last command was a
					// stop.
					await OnChargeON ();
					CheckChargedIsOffline = true;
				}

			} else if ( (dSlider.Value >= _BindData.DratazoPackBatteryValue) || 
						(mSlider.Value <= _BindData.MobileBatteryValue ))	{

				// charging should NOT be running
                if (_BindData.MobileBatteryIsCharging == BatteryStatus.Charging || CheckChargedIsOffline == true)
                {
                    // Sent when the phone still reports Charging, or when the last command was a
                    // start.
                    await OnChargeOFF();
                    CheckChargedIsOffline = false;
                }


            }
			else
			{
				// conditions not clear --> charging off
				await OnChargeOFF();
			}
		}
		// ----------------------------------------------------------------
		// ----------------------------------------------------------------
		// ---                                                          ---
		// ---   SLIDER:   Battery Personal / Mobile Slider             ---
		// ---                                                          ---
		// ----------------------------------------------------------------
		// ----------------------------------------------------------------

		void mSlider_ValueChanged( System.Object _Sender, System.EventArgs _Eargs )
		{
			mSliderFunc ();
		}

		/// <summary>
		/// Same label and marker math as dSliderFunc, applied to the phone slider and image.
		/// </summary>
		private void mSliderFunc()
		{
			_BindData.mSliderTextBinding = "ab " + mSlider.Value.ToString("00") + "% laden";
			double invert_slider_value = (100 - mSlider.Value);

			if (mBatteryImage.Height < 0)
				return;
			mBatteryFillIndicator.TranslationY =
				(invert_slider_value/100) * mBatteryImage.Height + mBatteryImage.Height * _BindData.BatteryFillDelta * (mSlider.Value/100);
			mBatteryFillIndicator.WidthRequest = mBatteryFill.Width*0.9;

			SaveDataInCurrentProperties();
		}

        private void UpdateChargingPicture()
        {
			// The charging frame is shown while the phone's status is Charging and the plain
			// frame otherwise. Image changes are posted to the main thread because this also
			// runs from the timer.
			if ((_BindData.MobileBatteryIsCharging == BatteryStatus.Charging) && (mBatteryImage.Source != mBatteryCharging))
            {
				Device.BeginInvokeOnMainThread (() => {
					mBatteryImage.Source = mBatteryCharging;
				});
            }
			else if ((_BindData.MobileBatteryIsCharging != BatteryStatus.Charging) && (mBatteryImage.Source == mBatteryCharging))
            {
				Device.BeginInvokeOnMainThread (() => {
					mBatteryImage.Source = mBattery;
				});
            }

            // Only the exact strings "true" and "false" change the pack frame; any other value
            // leaves it as it is.
            if (_BindData.DratazoPackLoading == "true" && dBatteryImage.Source != dBatteryCharging)
            {
				Device.BeginInvokeOnMainThread (() => {
					dBatteryImage.Source = dBatteryCharging;
				});
            }
            else if (_BindData.DratazoPackLoading == "false" && dBatteryImage.Source == dBatteryCharging)
            {
				Device.BeginInvokeOnMainThread (() => {
					dBatteryImage.Source = dBattery;
				});
            }
        }

        /// <summary>
        /// Same offset formula as the slider markers, driven by the phone level. For example, level
        /// 40 with H = 200 and delta 0 gives 120. A zero height is also skipped here.
        /// </summary>
        private void UpdateMobileBatteryFill()
		{
			double invert_slider_value = (100 - _BindData.MobileBatteryValue);

			double slider_value_as_percentage = ((double) _BindData.MobileBatteryValue) / 100;

			if (mBatteryImage.Height <= 0)
				return;
			_BindData.MobileBatteryFillImageValue =
				(invert_slider_value / 100.0f) * mBatteryImage.Height + mBatteryImage.Height * _BindData.BatteryFillDelta * slider_value_as_percentage;
		}
		
		/// <summary>
		/// Pack fill uses the same formula; only a negative height is skipped.
		/// </summary>
		private void UpdateDratazoPackBatteryFill()
		{
			double invert_slider_value = (100 - _BindData.DratazoPackBatteryValue);
			double slider_value_as_percentage = ((double)_BindData.DratazoPackBatteryValue) / 100;

			if (dBatteryImage.Height < 0)
				return;
			_BindData.DratazoPackBatteryFillImageValue =
				(invert_slider_value / 100.0f) * dBatteryImage.Height + dBatteryImage.Height * _BindData.BatteryFillDelta * slider_value_as_percentage;
		}
		/// <summary>
		/// The layout is rebuilt only when the size really changes, since this override can run
		/// repeatedly with the same size. A square size counts as portrait.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			if (_BindData.DeviceWidth != width || _BindData.DeviceHeight != height)
			{
				_BindData.DeviceWidth = width;
				_BindData.DeviceHeight = height;

				//set the UI

				if (_BindData.DeviceWidth > _BindData.DeviceHeight)
				{

					ResponsiveGridChangeLandscape();
				}
				else
				{

					ResponsiveGridChangePortrait();
				}


			}
			// Always called so the base page still lays out its children.
			base.OnSizeAllocated(_BindData.DeviceWidth, _BindData.DeviceHeight); //must be called
		}

		/// <summary>
		/// Builds a 3×5 grid whose star rows and columns centre a fixed block. The phone group sits
		/// in column 1, the logo in column 2 and the pack group in column 3.
		/// </summary>
		private void ResponsiveGridChangeLandscape()
		{
			innerGrid.ColumnDefinitions.Clear();
			innerGrid.RowDefinitions.Clear();
			innerGrid.RowSpacing = 0;
			innerGrid.ColumnSpacing = 0;
			innerGrid.Padding = 0;

			innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
			innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(180) });
			innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });

			innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

			childgrid_1.ColumnDefinitions.Clear();
			childgrid_1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
			childgrid_1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50)});
			childgrid_1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
			childgrid_1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
			// The rotation to 0 undoes the mirroring portrait applies, while childgrid_2 stays
			// mirrored at 180.
			childgrid_1.RotateYTo(0);

			childgrid_2.ColumnDefinitions.Clear();
			childgrid_2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10)});
			childgrid_2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50)});
			childgrid_2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
			childgrid_2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10)});
			childgrid_2.RotateYTo(180);

			// Children are removed first so repeated orientation switches never add them twice.
			innerGrid.Children.Remove(mLabel);
			innerGrid.Children.Remove(childgrid_1);
			innerGrid.Children.Remove(mLabel2);
			innerGrid.Children.Remove(dojaicon);
			innerGrid.Children.Remove(childgrid_2);
			innerGrid.Children.Remove(dLabel);
			innerGrid.Children.Remove(dLabel2);

			// Add takes the column first, then the row.
			innerGrid.Children.Add(mLabel, 1, 0);
			innerGrid.Children.Add(childgrid_1, 1, 1);
			innerGrid.Children.Add(mLabel2, 1, 2);
			innerGrid.Children.Add(dojaicon, 2, 1);
			innerGrid.Children.Add(dLabel, 3, 0);
			innerGrid.Children.Add(childgrid_2, 3, 1);
			innerGrid.Children.Add(dLabel2, 3, 2);

			mLabel.HorizontalOptions = new LayoutOptions (LayoutAlignment.End, true);
			mLabel2.HorizontalOptions = new LayoutOptions (LayoutAlignment.End, true);

			dLabel.HorizontalOptions = new LayoutOptions (LayoutAlignment.Start, true);
			dLabel2.HorizontalOptions = new LayoutOptions (LayoutAlignment.Start, true);

			childgrid_1.HorizontalOptions = new LayoutOptions (LayoutAlignment.Fill, true);
			childgrid_2.HorizontalOptions = new LayoutOptions (LayoutAlignment.Fill, true);

			childgrid_1.VerticalOptions = new LayoutOptions (LayoutAlignment.Fill, true);
			childgrid_2.VerticalOptions = new LayoutOptions (LayoutAlignment.Fill, true);


        }
		
		/// <summary>
		/// Stacks everything in one 320-wide column. The row heights 30+180+30+80+30+180+30 total
		/// 560, with the 80 row holding the logo.
		/// </summary>
		private void ResponsiveGridChangePortrait()
		{
            innerGrid.ColumnDefinitions.Clear();
			innerGrid.RowDefinitions.Clear();
			innerGrid.RowSpacing = 0;
			innerGrid.ColumnSpacing = 0;
			innerGrid.Padding = 0;

			innerGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (30) });
			innerGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (180) });
			innerGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (30) });
			innerGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (80) });
			innerGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (30) });
			innerGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (180) });
			innerGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (30) });

			innerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (320) });

			childgrid_1.ColumnDefinitions.Clear();
			childgrid_1.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (10) });
			childgrid_1.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });
			// The fixed widths 10+50+190+50+10 add up to 310, which fits the 320 column.
			childgrid_1.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (190) });
			childgrid_1.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });
			childgrid_1.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (10) });
			
			childgrid_1.RotateYTo(180);

			childgrid_2.ColumnDefinitions.Clear();
			// The outer columns here are star-sized, unlike the fixed 10s in childgrid_1, so the
			// extra width is shared at both edges.
			childgrid_2.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (10, GridUnitType.Star) });
			childgrid_2.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });
			childgrid_2.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (190) });
			childgrid_2.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });
			childgrid_2.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (10, GridUnitType.Star) });
			childgrid_2.RotateYTo (180);

			// remove children
			innerGrid.Children.Remove(mLabel);
			innerGrid.Children.Remove(childgrid_1);
			innerGrid.Children.Remove(mLabel2);
			innerGrid.Children.Remove(dojaicon);
			innerGrid.Children.Remove(childgrid_2);
			innerGrid.Children.Remove(dLabel);
			innerGrid.Children.Remove(dLabel2);

			// add children
			innerGrid.Children.Add (mLabel, 0, 0);
			innerGrid.Children.Add (childgrid_1, 0, 1);
			innerGrid.Children.Add (mLabel2, 0, 2);
			innerGrid.Children.Add (dojaicon, 0 , 3);
			innerGrid.Children.Add (dLabel, 0 ,4);
			innerGrid.Children.Add (childgrid_2, 0, 5);
			innerGrid.Children.Add (dLabel2, 0, 6);


			innerGrid.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true);
			innerGrid.VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true);

			mLabel.HorizontalOptions = new LayoutOptions (LayoutAlignment.Center, true);
			mLabel2.HorizontalOptions = new LayoutOptions (LayoutAlignment.Center, true);

			dLabel.HorizontalOptions = new LayoutOptions (LayoutAlignment.Center, true);
			dLabel2.HorizontalOptions = new LayoutOptions (LayoutAlignment.Center, true);

			childgrid_1.HorizontalOptions = new LayoutOptions (LayoutAlignment.Center, true);
			childgrid_2.HorizontalOptions = new LayoutOptions (LayoutAlignment.Center, true);

			childgrid_1.VerticalOptions = new LayoutOptions (LayoutAlignment.Fill, true);
			childgrid_2.VerticalOptions = new LayoutOptions (LayoutAlignment.Fill, true);

        }
        
        /// <summary>
        /// Setting a slider's Value raises ValueChanged when the value differs, and that handler
        /// redraws and saves again; the Slider clamps out-of-range values.
        /// </summary>
        public void LoadStoredProperties(int _D , int _M , int _DratazoBatteryValue)
        {

			dSlider.Value = _D;
			mSlider.Value = _M;

			_BindData.DratazoPackBatteryValue = _DratazoBatteryValue;
        }

        /// <summary>
        /// The same three keys are the ones the startup path passes back into LoadStoredProperties.
        /// </summary>
        public void SaveDataInCurrentProperties()
        {
			// The values are stored as ints; App reads them back with Convert.ToInt32 for
			// LoadStoredProperties.
			Application.Current.Properties ["SliderValue_DP"] = dSlider.Value;
			Application.Current.Properties ["SliderValue_MP"] = mSlider.Value;
			Application.Current.Properties ["DratazoPackBatteryValue"] = _BindData.DratazoPackBatteryValue;
        }

    }
}
