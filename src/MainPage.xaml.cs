/*
 * Runs the main page by polling shared static state in kStruct, ConnDSP and DSPdata on two
 * dispatcher timers and pushing it into the DSPblockView bound to the page. The 500 ms alive tick
 * records the current Shell page, triggers an auto-save on every second tick and refreshes device
 * block status only while MainPage is showing. The 1 ms response tick clears the response flags,
 * then animates the status blink and advances a scene-load handshake. Tapping a device block
 * selects that device and arms the handshake, which navigates to DevicePage once the device's
 * SceneLoad value changes.
 */
using DSPcore.lib;
using QuanoTix.ViewModel;

namespace QuanoTix
{
    public partial class MainPage : ContentPage
    {
        private readonly DSPblockView DSPView = new DSPblockView();
        private IDispatcherTimer tmrResponse;
        private IDispatcherTimer tmrAlive;
        /// <summary>
        /// Set on the first Loaded so the timers and StartUIsuccess run once, even though Loaded
        /// can fire again after navigating back.
        /// </summary>
        private bool IsStart;

        /// <summary>
        /// Written by AliveTick from the current page type; ResponseTick skips animation and device
        /// selection while it is false.
        /// </summary>
        private bool IsActive = false;
        private byte AliveSec;
        private string CurPageName = "";

        private Type? _lastPageType;
        /// <summary>
        /// Prevents overlapping AliveTick runs, since the timer keeps firing while
        /// UpdateDeviceBlock is awaited.
        /// </summary>
        private bool _isTickProcessing = false;

        /// <summary>
        /// Last seen kStruct.ledState, so UpdateBlink acts only when the LED state changes.
        /// </summary>
        private byte tmpState;
        private byte tmpCreateBlockWait;

        /// <summary>
        /// Scene handshake state: WaitScene is armed by a tap, SendSceneREQ marks the request as
        /// sent, and tmpWaitScene holds the SceneLoad value captured before the request.
        /// </summary>
        bool SendSceneREQ = false;
        bool WaitScene = false;
        int tmpWaitScene = 0;

        public MainPage()
        {
            InitializeComponent();
            this.BindingContext = DSPView;
            tmrResponse = this.Dispatcher.CreateTimer();  // เช็ค State ของ Device
            tmrResponse.Interval = TimeSpan.FromMilliseconds(1);
            tmrResponse.Tick += (s, e) => ResponseTick();

            tmrAlive = this.Dispatcher.CreateTimer();     // เช็คการเชื่ิอมต่อ
            tmrAlive.Interval = TimeSpan.FromMilliseconds(500);
            tmrAlive.Tick += (s, e) => AliveTick();

            CheckOnlineState();
        }

        void CheckOnlineState()
        {
            // The NetworkAccess value is cast to kStruct's enum; the ready flags are only set to
            // true here, never cleared.
            kStruct.MauiOnlineRDY = (NetworkAccessType)Connectivity.Current.NetworkAccess;
            if (kStruct.MauiOnlineRDY == NetworkAccessType.Internet)
            {
                kStruct.NetworkRDY = true;
                kStruct.OnlineRDY = true;
            }
        }

        void ContentPage_Loaded(object? sender, EventArgs e)
        {
            if (!IsStart)
            {
                IsStart = true;
                kStruct.StartUIsuccess();
                tmrResponse.Start();
                tmrAlive.Start();
            }
            DSPView.UpdateBackgroundStatus();
            DSPView.UpdateNetworkDevice();
            // Set on every load, so block status updates in AliveTick are enabled whenever the
            // page appears.
            ConnDSP.CreateDeviceModule = true;
        }

        void ContentPage_Unloaded(object? sender, EventArgs e)
        {
        }

        void ReadDeviceDisplay()
        {
            System.Text.StringBuilder sb = new();
        }
  
        async void AliveTick()
        {
            if (kStruct.ClosedStart) return;
            if (_isTickProcessing) return;
            _isTickProcessing = true;
            try
            {
                var CurPage = Shell.Current?.CurrentPage;
                if (CurPage == null) return;

                var pageType = CurPage.GetType();
                CurPageName = pageType.Name;
            
                // === Auto-save config when dirty ===
                // ทำทุก ~ 1 วินาที เพราะ AliveTick ทำงาน ทุก 500 monisec
                if (this.AliveSec < 1)
                {
                    this.AliveSec++;
                }
                else
                {
                    this.AliveSec = 0;
                    ConfigService.AutoSaveIfDirty();
                }

                // Auto-save above runs before this check, so it continues while other pages are
                // showing.
                if (pageType.Name != "MainPage")
                {
                    IsActive = false;
                    return;
                }
                IsActive = true;

                // A true result ends this tick before any status refresh.
                if (await DSPView.UpdateDeviceBlock()) return;

                // Device block not ready yet - skip status updates
                // (but still keep blinking animation running in ResponseTick)
                if (!ConnDSP.CreateDeviceModule) return;
                DSPView.UpdateBlockStatus();
                DSPView.UpdateDevCount();
                DSPView.UpdateBackgroundStatus();
                DSPView.UpdateNetworkDevice();
            }
            catch (Exception)
            {
                // Ignore any errors during navigation
            }
            finally
            {
                _isTickProcessing = false;
            }
        }

        async void ResponseTick()
        {
            await Task.Run(() => 
            { 
                // Runs on the thread pool and resets both response flags to NON on every tick.
                ConnDSP.frmRes = kStruct.Frm_Responce.NON;
                ConnDSP.CtrRES = kStruct.Ctr_Responce.NON;

            });
            // Animation ทำงานเฉพาะเมื่ออยู่ที่ MainPage
            if (!IsActive) return;
            UpdateBlink();
            SelectDevice();
        }

        void UpdateBlink()
        {
            // Returns unless ledState differs from the last value seen.
            if (tmpState == kStruct.ledState) return;
            tmpState = kStruct.ledState;
            if(tmpState == 0)
            {
                DSPView.blkState = "blk";
                if (ConnDSP.CreateDeviceModule) return;
                // Counts blink-off transitions while the module flag is false: the counter rises 0
                // to 6 over six transitions, and the seventh resets it and tries to set the flag
                // if network, data file and PC connection are all ready.
                if (tmpCreateBlockWait > 5)
                {
                    tmpCreateBlockWait = 0;
                    if (kStruct.NetworkRDY && ConnServer.LoadDataFileSuccess && ConnPC.StartConnPCsuccess)
                    {                        
                        ConnDSP.CreateDeviceModule = true;
                    }
                }
                else tmpCreateBlockWait++;
                return;
            }
           
            // For a non-zero LED state, blkState shows "online", "offline" or "netfail" from the
            // network flags.
            if (kStruct.NetworkRDY)
            {
                if (kStruct.OnlineRDY) DSPView.blkState = "online";
                else DSPView.blkState = "offline";
            }                       
            else DSPView.blkState = "netfail";        
        }

        async void SelectDevice()
        {
            if (!WaitScene) return;
            if(!SendSceneREQ)
            {
                // The first tick after a tap sends the request, and later ticks wait for the
                // reply.
                ConnDSP.LoadScene(DSPdata.MainModData.DeviceID);
                SendSceneREQ = true;
            }
            else if(tmpWaitScene != DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.SceneLoad)
            {                
                // Any change of SceneLoad from the captured value counts as the reply, so the
                // value is captured again before navigating and clearing the busy indicator.
                WaitScene = false;
                tmpWaitScene = DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.SceneLoad;
                await Shell.Current.GoToAsync("DevicePage", true);
                actBusy.IsRunning = false;
            }
        }

        private void tapEdit_Tapped(object sender, TappedEventArgs e)
        {
            if (actBusy.IsRunning) return;
            // The Border's ClassId holds the device index as text.
            int index = int.Parse(((Border)sender).ClassId);
            if (DSPdata.arrDevice[index].dev_Mode != kStruct.DEV_MODE.OPERATION) return;
            DSPdata.MainModData.DeviceID = index;
            // The output side is preferred when the model has output DSP channels; with neither
            // output nor input channels, IOside and chindex keep their previous values.
            if(DSPdata.arrDevice[DSPdata.MainModData.DeviceID].ModelData.Output_DSP > 0)
            {
                DSPdata.MainModData.IOside = IOside.OUTPUT;
                DSPdata.MainModData.chindex = 0;
            }
            else if(DSPdata.arrDevice[DSPdata.MainModData.DeviceID].ModelData.Input_DSP > 0)
            {
                DSPdata.MainModData.IOside = IOside.INPUT;
                DSPdata.MainModData.chindex = 0;
            }
            DSPView.UpdateBlockStatus();

            actBusy.IsRunning = true;
            // Captured before the handshake is armed so that SelectDevice can detect the next
            // SceneLoad change.
            tmpWaitScene = DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.SceneLoad;
            SendSceneREQ = false;
            WaitScene = true;
        }

        private void CollectionView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {

        }
    }
}
