/*
 * Drives the DSP device page. A 50 ms dispatcher timer polls the shared DSPdata device record to
 * refresh VU meters, rebuild the current module after a scene load, and rebind names when they
 * change. Tapping a channel border or label turns its ClassId into an index, and SelectChannel
 * stores it both in this page and in DSPdata.MainModData. SelectChannel then asks modHA to reload
 * and rebuilds the module view through SelectModule. Module panels are created lazily, added once
 * to grdPanel, and afterwards only refreshed and shown or hidden with ShowModule. The isBusy flag
 * on the bound DSPdeviceBlockView is set and cleared on the main thread, and it keeps channel
 * switches, module switches and GEQ tool commands from overlapping.
 */
using System;
using System.Threading.Tasks;
using QuanoTix.Modules;
using QuanoTix.ViewModel;
using DSPcore.lib;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace QuanoTix.Pages;

/// <summary>
/// 設備主頁（DevicePage.cs）負責管理 DSP 設備的操作介面，包含：
///
/// - 初始化與管理多個模組（PEQ, GEQ, Limiter, FIR, Delay, OutputRouting 等）。
/// - 處理使用者選擇頻道（輸入/輸出/擴充端口）以及切換模組（EQ、Low Pass Filter:Xover、Delay）。
/// - 負責畫面更新（如 VU Meter、頻道狀態、模組資料binding）。
/// - 定期刷新畫面內容，確保與 DSP 設備狀態同步。
/// - 當選擇頻道時，會更新輸入輸出的資料狀態（透過 ChannelDataModel 與 DSPdeviceBlockView）。
/// - 切換模組時，確保只顯示當前模組對應的控制介面，其他模組暫時隱藏。
/// - 同時作為 EQ 圖表模組等子模組的容器，並處理模組間的事件傳遞。
/// </summary>
public partial class DevicePage : ContentPage
{
    /// <summary>
    /// Each module panel starts null and is built the first time SelectModule picks it, then stays
    /// in grdPanel and is reused, so any code that touches these fields must check for null first.
    /// </summary>
    private PEQ? modPEQ;
    private GEQ? modGEQ;
    private Delay? modDelay;
    private Limiter? modLimit;
    private Xover? modXover;
    private FIR? modFIR;
    private OutputRouting? modOutputRouting;
    /// <summary>
    /// Holds the module now shown. It stays NONE until the first SelectModule, and VUTick only
    /// rebuilds it after a scene change when it is not NONE.
    /// </summary>
    private kStruct.MODULE_TYPE currentSelectModule;
    private bool AddedHeadAmp;
    private IDispatcherTimer tmrVU;
    /// <summary>
    /// Holds the last SceneLoad value VUTick saw. A different value from the device response means
    /// a scene was loaded.
    /// </summary>
    private int tmpCurrentScene;
    /// <summary>
    /// Holds the LoopCount baseline of the last name check, so that check runs at most once per
    /// 1000 loop counts.
    /// </summary>
    private long tmpLoopCount;
    /// <summary>
    /// Holds the last NameRes value seen, so DeviceDataBinding runs only when the device reports a
    /// new one.
    /// </summary>
    private int tmpRESname;

    /// <summary>
    /// Serves as BindingContext and also holds the isBusy flag, the input and port channel counts,
    /// and the VU values.
    /// </summary>
    private DSPdeviceBlockView DeviceBlockV = new DSPdeviceBlockView();
    /// <summary>
    /// Stays true until the first channel selection. That selection passes true to UpdateHA and
    /// skips SelectModule, and modHA_evnModuleChange reads the flag to show a module without taking
    /// the busy flag.
    /// </summary>
    private bool FirstSelect = true;
    /// <summary>
    /// SelIO NONE and SelCH -1 make sure the first tap never matches the duplicate-selection check
    /// in SelectChannel.
    /// </summary>
    private IOside SelIO = IOside.NONE;
    private int SelCH = -1;

    /// <summary>
    /// 建構 DevicePage 頁面
    /// 初始化 UI 與事件綁定，並啟動定時更新
    /// </summary>
    public DevicePage()
    {
        InitializeComponent();
        DeviceBlockV.GetDspDataBlock();
        BindingContext = DeviceBlockV;

        // The timer is created here but only started in ContentPage_Loaded. Each tick calls VUTick
        // through the page's dispatcher.
        tmrVU = Dispatcher.CreateTimer();
        tmrVU.Interval = TimeSpan.FromMilliseconds(50);
        tmrVU.Tick += (s, e) => VUTick();
    }

    /// <summary>
    /// 頁面載入時啟動 UI 更新 Timer
    /// </summary>
    private void ContentPage_Loaded(object? sender, EventArgs e)
    {
        // Skips Start when a repeated Loaded event finds the timer already running.
        if (!tmrVU.IsRunning)
        {
            tmrVU.Start();
        }
    }

    /// <summary>
    /// 返回上一頁
    /// </summary>
    private async void cmdBack_Clicked(object? sender, EventArgs e)
    {
        // ".." pops back one level in Shell navigation.
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// 進入設備設定頁面
    /// </summary>
    private async void cmdSetting_Clicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("DeviceSetting", true);
    }

    /// <summary>
    /// 進入設備路由設定頁面
    /// </summary>
    private async void cmdRouting_Clicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("DeviceRouting", true);
    }

    /// <summary>
    /// 定時任務：每次 Timer Tick 執行，用於更新模組輸出位準 (VU Meter)
    /// </summary>
    public void VUTick()
    {
        // There is nothing to poll until modHA exists, and SelectModule creates it when it is
        // still null.
        if (modHA == null) return;
        if (kStruct.ClosedStart) return;
        // A changed SceneLoad means the device loaded another scene. The shown module is rebuilt
        // from the new data and the rest of this tick is skipped, so VU and names refresh on the
        // next tick.
        if (tmpCurrentScene != DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.SceneLoad)
        {
            tmpCurrentScene = DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.SceneLoad;
            if (currentSelectModule != kStruct.MODULE_TYPE.NONE)
            {
                SelectModule(currentSelectModule);
            }
            return;
        }

        // No VU work is done while a channel or module switch holds the busy flag.
        if (DeviceBlockV.isBusy) return;
        modHA.UpdateVolume();

        // UpdateVU changes bound view-model values, so it is queued to the main thread.
        MainThread.BeginInvokeOnMainThread(() => {
            DeviceBlockV.UpdateVU();
        });

        // Throttles the name check. With tmpLoopCount at 500, the check waits until LoopCount
        // passes 1500, then moves the baseline to the current count.
        if (kStruct.LoopCount - tmpLoopCount > 1000)
        {
            tmpLoopCount = kStruct.LoopCount;

            if (tmpRESname != DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.NameRes)
            {
                tmpRESname = DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.NameRes;
                DeviceBlockV.DeviceDataBinding();
            }
        }
    }

    /// <summary>
    /// 使用者點選輸入頻道
    /// </summary>
    private void cmdInputSelect_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;
        // ClassId holds the flat channel index as text; int.Parse throws FormatException if it is
        // not an integer.
        int tmp = int.Parse(b.ClassId);
        selInput(tmp);
    }

    /// <summary>
    /// 使用者點選輸入頻道的標籤
    /// </summary>
    private void LabelInputSelect_Tapped(object sender, TappedEventArgs e)
    {
        Label b = (Label)sender;
        int tmp = int.Parse(b.ClassId);
        selInput(tmp);
    }

    /// <summary>
    /// 處理輸入頻道的選取（分為普通輸入與擴充端口輸入）
    /// </summary>
    private void selInput(int chindex)
    {
        // Input indices are flat: the first inputNum are regular inputs and the next PortInputNum
        // are port inputs, renumbered from 0. For example, with inputNum 4 and PortInputNum 2,
        // index 5 becomes PORT_IN channel 1, and index 6 or higher is ignored.
        if (chindex < DeviceBlockV.inputNum)
        {
            // 普通輸入
            SelectChannel(chindex, IOside.IN);
        }
        else if (chindex < DeviceBlockV.inputNum + DeviceBlockV.PortInputNum)
        {
            // 擴充端口輸入
            int portIndex = chindex - DeviceBlockV.inputNum;
            SelectChannel(portIndex, IOside.PORT_IN);
        }
    }

    /// <summary>
    /// 使用者點選輸出頻道
    /// </summary>
    private void cmdOutputSelect_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;
        int tmp = int.Parse(b.ClassId);
        // Output ClassIds are used as the OUT channel index directly, with no offset.
        SelectChannel(tmp, IOside.OUT);
    }

    private void LabelOutputSelect_Tapped(object sender, TappedEventArgs e)
    {
        Label b = (Label)sender;
        int tmp = int.Parse(b.ClassId);
        SelectChannel(tmp, IOside.OUT);
    }

    /// <summary>
    /// 選擇輸入/輸出頻道，並同步更新模組資料
    /// </summary>
    private async void SelectChannel(int ch, IOside side)
    {
        // A negative index, a held busy flag, or a repeated tap on the same channel and side each
        // returns at once without touching any state.
        if (ch < 0) return;

        //指定此時無法切換頻道
        if (DeviceBlockV.isBusy) return;
        if (ch == SelCH && side == SelIO) return;

        // SetBusyAsync returns true if another task took the flag between the check above and this
        // call, so this selection backs off.
        if (await SetBusyAsync(true)) return;

        try
        {
            await Task.Delay(100);
            SelIO = side; //IN/OUT 指派
            SelCH = ch;   //index 指派
            // Writes to the shared DSPdata.MainModData, which the module constructors and their
            // Create and update calls receive as the channel's data.
            DSPdata.MainModData.IOside = side;
            DSPdata.MainModData.chindex = ch;

            await SelectChannelAsync();

            //無論成功或失敗，恢復面板狀態
            await Task.Run(async () =>
            {
                CHblockViewUpdate();
            });
            await Task.Delay(100); //讓介面多點時間恢復
        }
        catch (Exception)
        { }
        finally
        {
            // The finally block clears the flag even when loading throws; otherwise every later
            // selection would stop at the busy check.
            await SetBusyAsync(false);
        }
    }

    /// <summary>
    /// 更新 UI 上的頻道顯示
    /// </summary>
    private void CHblockViewUpdate()
    {
        // 依照選取的頻道更新畫面
        if (SelIO == IOside.IN)
        {
            // Uses the index stored in MainModData, which equals SelCH after SelectChannel. For
            // PORT_IN it is the port-relative index, and NONE draws no selection.
            DeviceBlockV.SetSelectBlock(DSPdata.MainModData.chindex, IOside.IN);
        }
        else if (SelIO == IOside.OUT)
        {
            DeviceBlockV.SetSelectBlock(DSPdata.MainModData.chindex, IOside.OUT);
        }
        else if (SelIO == IOside.PORT_IN)
        {
            DeviceBlockV.SetSelectBlock(DSPdata.MainModData.chindex, IOside.PORT_IN);
        }
    }

    /// <summary>
    /// 選取並載入指定頻道的模組資料
    /// </summary>
    private async Task SelectChannelAsync()
    {
        // UpdateHA gets true only on the first call. Later calls rebuild the current module for
        // the new channel; on the first, the module is shown through modHA_evnModuleChange while
        // FirstSelect is still true.
        modHA!.UpdateHA(FirstSelect);

        if (FirstSelect == true)
        {
            FirstSelect = false;
        }
        else
        {
            SelectModule(currentSelectModule);
        }
    }

    /// <summary>
    /// 更新設備面板資料（EQ、GEQ、XOver）
    /// </summary>
    private void UpdateDevicePanel()
    {
        // Refreshes only the visible module, and is called on a LINK event. SIMPLEX needs both the
        // PEQ and Xover panels, and refreshes the PEQ link state together with the crossover data.
        if (currentSelectModule == kStruct.MODULE_TYPE.PEQ20)
        {
            if (modPEQ == null) return;
            modPEQ.UpdateLink();
            modPEQ.UpdateEQ();
        }
        else if (currentSelectModule == kStruct.MODULE_TYPE.GEQ31)
        {
            if (modGEQ == null) return;
            modGEQ.UpdateLink();
            modGEQ.UpdateBand();
        }
        else if (currentSelectModule == kStruct.MODULE_TYPE.SIMPLEX)
        {
            if (modPEQ == null) return;
            if (modXover == null) return;
            modPEQ.UpdateLink();
            modXover.UpdateData();
        }
    }

    /// <summary>
    /// 選擇並顯示指定類型的模組（PEQ, GEQ, Limit, FIR, Routing, Xover, Delay）。
    /// </summary>
    /// <param name="mod">要顯示的模組類型。</param>
    private void SelectModule(kStruct.MODULE_TYPE mod)
    {
        // sameModule is false when the requested type differs from the current one. It is passed
        // to CreateEQ, CreateDelay and CreateLimit together with the channel data.
        var sameModule = true;
        if (currentSelectModule != mod)
        {
            currentSelectModule = mod;
            sameModule = false;
        }

        // Creates modHA if it is still null, so the Ability checks below have an object to read.
        if (modHA == null)
        {
            modHA = new HeadAmp
            {
            };
        }

        // Each branch shows the requested module only if its device Ability flag is set, and
        // returns on success. If the flag is off, or the type matches no branch (NONE, for
        // example), control falls to the fallback below.
        if (mod == kStruct.MODULE_TYPE.PEQ20)
        {   //ModType, selectCH
            if (modHA.HA_DATA.Ability.isPEQ)
            {
                if (modPEQ == null)
                {
                    modPEQ = new PEQ(DSPdata.MainModData);
                    grdPanel.Children.Add(modPEQ);
                }
                else
                {
                    // Reuse path: the existing panel reloads from the current MainModData, and
                    // nothing new is added to grdPanel.
                    modPEQ.CreateEQ(DSPdata.MainModData, sameModule);
                    modPEQ.UpdateEQ();
                }
                ShowModule(kStruct.MODULE_TYPE.PEQ20);
                return;
            }
        }
        else if (mod == kStruct.MODULE_TYPE.GEQ31)
        {   //ModType, selectCH
            if (modHA.HA_DATA.Ability.isGEQ)
            {
                if (modGEQ == null)
                {
                    modGEQ = new GEQ(DSPdata.MainModData);
                    // The tools event is subscribed only when the panel is created, so cmdTools is
                    // attached once per GEQ panel.
                    modGEQ.evnTools += cmdTools;
                    grdPanel.Children.Add(modGEQ);
                }
                else
                {
                    modGEQ.CreateEQ(DSPdata.MainModData, sameModule);
                }
                ShowModule(kStruct.MODULE_TYPE.GEQ31);
                return;
            }
        }
        else if (mod == kStruct.MODULE_TYPE.DELAY)
        {   //ModType, selectCH
            if (modHA.HA_DATA.Ability.isDELAY)
            {
                if (modDelay == null)
                {
                    modDelay = new Delay(DSPdata.MainModData, false);
                    grdPanel.Children.Add(modDelay);
                }
                else
                {
                    modDelay.CreateDelay(DSPdata.MainModData, sameModule);
                }
                ShowModule(kStruct.MODULE_TYPE.DELAY);
                return;
            }
        }
        else if (mod == kStruct.MODULE_TYPE.LIMIT)
        {   //ModType, selectCH
            if (modHA.HA_DATA.Ability.isLIMIT)
            {
                if (modLimit == null)
                {
                    modLimit = new Limiter(DSPdata.MainModData, false);
                    grdPanel.Children.Add(modLimit);
                }
                else
                {
                    modLimit.CreateLimit(DSPdata.MainModData, sameModule);
                }
                ShowModule(kStruct.MODULE_TYPE.LIMIT);
                return;
            }
        }
        else if (mod == kStruct.MODULE_TYPE.SIMPLEX)
        {   //ModType, selectCH
            if (modHA.HA_DATA.Ability.isXover)
            {
                if (modXover == null)
                {
                    modXover = new Xover(DSPdata.MainModData) { };
                    grdPanel.Children.Add(modXover);
                }
                else
                {
                    modXover.CreateXover(DSPdata.MainModData);
                }
                ShowModule(kStruct.MODULE_TYPE.SIMPLEX);
                return;
            }
        }
        else if (mod == kStruct.MODULE_TYPE.FIR)
        {   //ModType, selectCH
            if (modHA.HA_DATA.Ability.isFIR)
            {
                if (modFIR == null)
                {
                    modFIR = new FIR(DSPdata.MainModData) { };
                    grdPanel.Children.Add(modFIR);
                }
                else
                {
                    modFIR.CreateFIR(DSPdata.MainModData);
                }
                ShowModule(kStruct.MODULE_TYPE.FIR);
                return;
            }
        }
        else if (mod == kStruct.MODULE_TYPE.OUTPUT_ROUTING)
        {
            if (modHA.HA_DATA.Ability.isRouting)
            {
                if (modOutputRouting == null)
                {
                    modOutputRouting = new OutputRouting(DSPdata.MainModData);
                    grdPanel.Children.Add(modOutputRouting);
                }
                else
                {
                    modOutputRouting.updateRouting(DSPdata.MainModData);
                }
                ShowModule(kStruct.MODULE_TYPE.OUTPUT_ROUTING);
                return;
            }
        }

        //上面都不中
        if (modHA.HA_DATA.Ability.isPEQ)
        {   //ModType, selectCH
            // Fallback: picks the first supported module of PEQ, GEQ and Xover and overwrites
            // currentSelectModule to match it. If none of the three is supported, nothing is shown
            // or hidden and currentSelectModule keeps the requested type.
            if (modPEQ == null)
            {
                modPEQ = new PEQ(DSPdata.MainModData);
                grdPanel.Children.Add(modPEQ);
            }
            else
            {
                // The fallback always passes false as sameModule here, unlike the explicit
                // branches above.
                modPEQ.CreateEQ(DSPdata.MainModData, false);
            }
            currentSelectModule = kStruct.MODULE_TYPE.PEQ20;
            ShowModule(kStruct.MODULE_TYPE.PEQ20);
        }
        else if (modHA.HA_DATA.Ability.isGEQ)
        {   //ModType, selectCH
            if (modGEQ == null)
            {
                modGEQ = new GEQ(DSPdata.MainModData);
                modGEQ.evnTools += cmdTools;
                grdPanel.Children.Add(modGEQ);
            }
            else
            {
                modGEQ.CreateEQ(DSPdata.MainModData, false);
                // Unlike the explicit GEQ branch, the fallback also calls UpdateBand after
                // CreateEQ.
                modGEQ.UpdateBand();
            }
            currentSelectModule = kStruct.MODULE_TYPE.GEQ31;
            ShowModule(kStruct.MODULE_TYPE.GEQ31);
        }
        else if (modHA.HA_DATA.Ability.isXover)
        {   //ModType, selectCH
            if (modXover == null)
            {
                modXover = new Xover(DSPdata.MainModData) { };
                grdPanel.Children.Add(modXover);
            }
            else
            {
                modXover.CreateXover(DSPdata.MainModData);
            }
            currentSelectModule = kStruct.MODULE_TYPE.SIMPLEX;
            ShowModule(kStruct.MODULE_TYPE.SIMPLEX);
        }
    }

    /// <summary>
    /// 控制模組可見性（只顯示指定模組，其他隱藏）。
    /// </summary>
    /// <param name="typ">要顯示的模組類型。</param>
    private void ShowModule(kStruct.MODULE_TYPE typ)
    {
        // Panels are hidden, not removed, so every created panel stays in grdPanel. A type with no
        // matching panel hides all of them.
        if (modPEQ != null)
        {
            if (typ == kStruct.MODULE_TYPE.PEQ20)
                modPEQ.IsVisible = true;
            else
                modPEQ.IsVisible = false;
        }

        if (modGEQ != null)
        {
            if (typ == kStruct.MODULE_TYPE.GEQ31)
                modGEQ.IsVisible = true;
            else
                modGEQ.IsVisible = false;
        }

        if (modDelay != null)
        {
            if (typ == kStruct.MODULE_TYPE.DELAY)
                modDelay.IsVisible = true;
            else
                modDelay.IsVisible = false;
        }

        if (modLimit != null)
        {
            if (typ == kStruct.MODULE_TYPE.LIMIT)
                modLimit.IsVisible = true;
            else
                modLimit.IsVisible = false;
        }

        if (modXover != null)
        {
            if (typ == kStruct.MODULE_TYPE.SIMPLEX)
                modXover.IsVisible = true;
            else
                modXover.IsVisible = false;
        }

        if (modFIR != null)
        {
            if (typ == kStruct.MODULE_TYPE.FIR)
                modFIR.IsVisible = true;
            else
                modFIR.IsVisible = false;
        }

        if (modOutputRouting != null)
        {
            if (typ == kStruct.MODULE_TYPE.OUTPUT_ROUTING)
                modOutputRouting.IsVisible = true;
            else
                modOutputRouting.IsVisible = false;
        }
    }

    /// <summary>
    /// 模組切換事件（由子模組觸發）。
    /// </summary>
    /// <param name="mod">選擇的模組類型。</param>
    private async void modHA_evnModuleChange(kStruct.MODULE_TYPE mod)
    {
        // LINK only refreshes the visible panel. XOVER is mapped to SIMPLEX because the crossover
        // panel is stored and shown under SIMPLEX.
        if (mod == kStruct.MODULE_TYPE.LINK)
        {
            UpdateDevicePanel();
            return;
        }
        if (mod == kStruct.MODULE_TYPE.XOVER) mod = kStruct.MODULE_TYPE.SIMPLEX;

        // A request for the module already shown is ignored.
        if (currentSelectModule == mod)
        {
            return;
        }

        //UpdateHA(true) 於頻道選取中（已忙碌）觸發：直接顯示第一個模組
        if (FirstSelect) { SelectModule(mod); return; }
        // After the first selection, a switch takes the busy flag; if the flag is already held,
        // the request is dropped, not queued.
        if (await SetBusyAsync(true)) return;

        await Task.Delay(100);

        SelectModule(mod);

        await Task.Delay(100);

        await SetBusyAsync(false);
    }

    /// <summary>
    /// 設定忙碌狀態（True/False）。True 表示正在處理，False 表示完成。
    /// </summary>
    private bool SetBusy(bool bsy)
    {
        //已經在處理
        if (bsy == true && DeviceBlockV.isBusy == true) return true;

        MainThread.InvokeOnMainThreadAsync(() =>
        {
            DeviceBlockV.isBusy = bsy;
        });
        return false;
    }

    private async Task<bool> SetBusyAsync(bool bsy)
    {
        // The test and the assignment run inside one main-thread callback, so callers of this
        // method take the flag one at a time. It returns true only when asked to set a flag
        // already set; clearing always returns false.
        return await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // 已經在處理
            if (bsy && DeviceBlockV.isBusy) return true;

            DeviceBlockV.isBusy = bsy;
            return false;
        });
    }


    /// <summary>
    /// 工具事件處理，用於同步忙碌狀態。
    /// </summary>
    /// <param name="hdr">模組標頭。</param>
    /// <param name="mod">模組類型。</param>
    /// <param name="cmd">命令類型。</param>
    private async void cmdTools(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd)
    {
        // START and COMPLITE from the GEQ tools set and clear the busy flag, which blocks channel
        // and module switches between them; other commands do nothing.
        if (cmd == kCOMMAND.START)
        {
            //只要有 START 事件，就要 SETBUSY
            await SetBusyAsync(true);
        }
        else if (cmd == kCOMMAND.COMPLITE)
        {
            await SetBusyAsync(false);
        }
    }

}
