/*
 * Hosts a crossover editor with one high-pass and one low-pass filter, drawing their curves
 * through layered GraphicsViews and turning pointer, tap and button input into frequency changes.
 * CreateXover builds the view model and the EQdrawer with its drawable layers, puts a gesture grid
 * on top, then binds the view model and draws the response once. Gesture handlers pass points to
 * EQdrawer, which calls onfftDrawMouseMove with a band id and a frequency. That handler writes the
 * value to the view model, redraws through DrawFFT and sends the matching command. The shared
 * RESupdate flag makes the slider and picker handlers skip redraws while these updates run.
 */
using System.Dynamic;
using System.Runtime;
using QuanoTix.Modules.EQfft;
using QuanoTix.ViewModel;
using static DSPcore.lib.kStruct;

using Mopups.Services;

namespace QuanoTix.Modules;

public partial class Xover : ContentView
{
    private EQfftGenerator fftGen;
    private EQdrawer EQdraw;
    /// <summary>
    /// Band ids for the high-pass and low-pass filters. They are passed to the band drawers and to
    /// setEQParam, and compared with the pkindex of the drawer callback.
    /// </summary>
    public const int HPFband = 31, LPFband = 32;
    tag_module_header moddata = new tag_module_header(0);
    private XOVERview XoverView;
    int tmpPK = 0;
    /// <summary>
    /// Count of ordinary EQ bands. It stays 0 here, so the view arrays have two slots: index 0 for
    /// high-pass and index 1 for low-pass.
    /// </summary>
    int BandNum = 0;
    /// <summary>
    /// True while the code itself changes filter values. Slider_ValueChanged and
    /// Picker_SelectedIndexChanged return early while it is set.
    /// </summary>
    bool RESupdate = false;
    /// <summary>
    /// Set at the end of CreateXover. The bypass, slider and picker handlers do nothing until then.
    /// </summary>
    bool isCreated = false;
    /// <summary>
    /// True from pan start until the pan completes or is cancelled. PointerMoved ignores input in
    /// that time, so a pan does not also drag a filter point.
    /// </summary>
    bool isPanning = false;

    GraphicsView grvBackground = new GraphicsView();
    GraphicsView[] grvWaveBand = new GraphicsView[0];
    GraphicsView[] grvQblock = new GraphicsView[0];
    GraphicsView[] grvMainBlock = new GraphicsView[0];
    GraphicsView grvGlobalLine = new GraphicsView();

    PointerGestureRecognizer Pgesture = new PointerGestureRecognizer();
    TapGestureRecognizer Tgesture = new TapGestureRecognizer();
    PanGestureRecognizer PanGesture = new PanGestureRecognizer();
    PinchGestureRecognizer PinGesture = new PinchGestureRecognizer();
    Grid grdGesture = new Grid();

    public bool EnableGain = true;

    Point currPoint = new Point(0.0, 0.0);
    /// <summary>
    /// Pan position at the last accepted update, used as the reference for the movement threshold.
    /// </summary>
    Point SendPoint = new Point(0.0, 0.0);

    /// <summary>
    /// Wires the gestures only. CreateXover must still run before any gesture arrives, because the
    /// handlers use EQdraw and XoverView.
    /// </summary>
    public Xover()
    {
        InitializeComponent();
        Pgesture.PointerMoved += PointerGestureRecognizer_PointerMoved;
        Pgesture.PointerPressed += PointerGestureRecognizer_PointerPressed;
        Pgesture.PointerReleased += PointerGestureRecognizer_PointerReleased;
        grdGesture.GestureRecognizers.Add(Pgesture);
        Tgesture.Tapped += TapGestureRecognizer_Tapped;
        grdGesture.GestureRecognizers.Add(Tgesture);
        PanGesture.PanUpdated += PanGestureRecognizer_PanUpdated;
        grdGesture.GestureRecognizers.Add(PanGesture);
        PinGesture.PinchUpdated += PinGesture_PinchUpdated;
        grdGesture.GestureRecognizers.Add(PinGesture);
    }
    public Xover(tag_module_header hdr)
    {
        InitializeComponent();

        Pgesture.PointerMoved += PointerGestureRecognizer_PointerMoved;
        Pgesture.PointerPressed += PointerGestureRecognizer_PointerPressed;
        Pgesture.PointerReleased += PointerGestureRecognizer_PointerReleased;
        grdGesture.GestureRecognizers.Add(Pgesture);
        Tgesture.Tapped += TapGestureRecognizer_Tapped;
        grdGesture.GestureRecognizers.Add(Tgesture);
        PanGesture.PanUpdated += PanGestureRecognizer_PanUpdated;
        grdGesture.GestureRecognizers.Add(PanGesture);
        PinGesture.PinchUpdated += PinGesture_PinchUpdated;
        grdGesture.GestureRecognizers.Add(PinGesture);

        CreateXover(hdr);
    }
    public void CreateXover(tag_module_header hdr)
    {
        moddata = hdr;
        RESupdate = true;
        XoverView = new XOVERview(moddata);
        // Clearing the grid lets CreateXover rebuild every layer when it is called again with a
        // new header.
        grdGraph.Children.Clear();

        EQdraw = new EQdrawer();
        EQdraw.BandNumber = 0;
        EQdraw.isHasHLPF = true;
        EQdraw.onFFTMouseMoveEvent += onfftDrawMouseMove;
        EQdraw.InitialDrawData();
        DrawGraph();
        // Added after the drawing layers, so the gesture grid is last among the Grid's children
        // and sits above them to receive input.
        grdGraph.Children.Add(grdGesture);

        fftGen = new EQfftGenerator(0);

        BindingContext = XoverView;
        // DrawFFT uses fftGen and the view arrays built by DrawGraph, so it must come after both.
        DrawFFT();
        RESupdate=false;
        isCreated = true;
    }
    /// <summary>
    /// Builds the drawing layers in Z order by adding each GraphicsView to grdGraph in turn:
    /// background, ordinary band curves, global line, optional Q blocks, main blocks, then the
    /// high-pass and low-pass curves and blocks last so they draw on top. Each array holds BandNum
    /// + 2 slots, and the last two are the filter slots.
    /// </summary>
    void DrawGraph()
    {

        grvBackground.Drawable = EQdraw.DBackGround;
        grdGraph.Children.Add(grvBackground);

        grvWaveBand = new GraphicsView[BandNum + 2];
        grvQblock = new GraphicsView[BandNum + 2];
        grvMainBlock = new GraphicsView[BandNum + 2];

        // With BandNum at 0 this loop and the two below do not run.
        for (int i = 0; i < BandNum; i++)
        {
            grvWaveBand[i] = new GraphicsView();
            EQdraw.Dband[i] = new EQbandDraw(i);
            grvWaveBand[i].Drawable = EQdraw.Dband[i];
            grdGraph.Children.Add(grvWaveBand[i]);
        }
        grvGlobalLine = new GraphicsView();
        grvGlobalLine.Drawable = EQdraw.DglobalLine;
        grdGraph.Children.Add(grvGlobalLine);

        if (EQdraw.DrawQblock)
        {
            for (int i = 0; i < BandNum; i++)
            {
                grvQblock[i] = new GraphicsView();
                EQdraw.DqBlock[i] = new EQblockQ(i);
                grvQblock[i].Drawable = EQdraw.DqBlock[i];
                grdGraph.Children.Add(grvQblock[i]);
            }
        }
        for (int i = 0; i < BandNum; i++)
        {
            grvMainBlock[i] = new GraphicsView();
            EQdraw.DmainBlock[i] = new EQmainBlock(i);
            grvMainBlock[i].Drawable = EQdraw.DmainBlock[i];
            grdGraph.Children.Add(grvMainBlock[i]);
        }

        grvWaveBand[BandNum] = new GraphicsView();
        grvWaveBand[BandNum + 1] = new GraphicsView();
        EQdraw.Dband[BandNum] = new EQbandDraw(HPFband);
        EQdraw.Dband[BandNum + 1] = new EQbandDraw(LPFband);
        grvWaveBand[BandNum].Drawable = EQdraw.Dband[BandNum];
        grvWaveBand[BandNum + 1].Drawable = EQdraw.Dband[BandNum + 1];
        grdGraph.Children.Add(grvWaveBand[BandNum]);
        grdGraph.Children.Add(grvWaveBand[BandNum + 1]);

        grvMainBlock[BandNum] = new GraphicsView();
        grvMainBlock[BandNum + 1] = new GraphicsView();
        EQdraw.DmainBlock[BandNum] = new EQmainBlock(HPFband);
        EQdraw.DmainBlock[BandNum + 1] = new EQmainBlock(LPFband);
        grvMainBlock[BandNum].Drawable = EQdraw.DmainBlock[BandNum];
        grvMainBlock[BandNum + 1].Drawable = EQdraw.DmainBlock[BandNum + 1];
        grdGraph.Children.Add(grvMainBlock[BandNum]);
        grdGraph.Children.Add(grvMainBlock[BandNum + 1]);


    }
    public void UpdateLink()
    {
        if (XoverView == null)
        {
            return;
        }
        XoverView.xoverData.UpdateLink();
    }

    void UpdateFFT()
    {


    }
    void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
    {
        if (sender == null)
        {
            return;
        }
        Point? pg = e.GetPosition((View)sender);
        if (pg != null)
        {
            currPoint = (Point)pg;
            EQdraw.OnMouseUp(currPoint);
        }
    }
    void PointerGestureRecognizer_PointerMoved(object sender, PointerEventArgs e)
    {
        if (sender == null)
        {
            return;
        }
        if(isPanning)
        {
            return;
        }
        Point? pg = e.GetPosition((View)sender);
        if (pg != null)
        {
            currPoint = (Point)pg;
            if (EQdraw.OnMouseMove(currPoint, true))
            {
                UpdateFFT();
            }
        }
    }
    void PointerGestureRecognizer_PointerPressed(object sender, PointerEventArgs e)
    {
        if (sender == null)
        {
            return;
        }
        Point? pg = e.GetPosition((View)sender);
        if (pg != null)
        {
            currPoint = (Point)pg;
            if (EQdraw.OnMouseDown(currPoint, true))
            {
                UpdateFFT();
            }
        }
    }
    void PointerGestureRecognizer_PointerReleased(object sender, PointerEventArgs e)
    {
        Point? pg = e.GetPosition((View)sender);
        if (pg != null)
        {
            currPoint = (Point)pg;
            EQdraw.OnMouseUp(currPoint);
        }
    }
    void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (sender == null)
        {
            return;
        }
        Point? pg = e.GetPosition((View)sender);
        if (pg == null)
        {
            return;
        }
        currPoint = (Point)pg;
        // A tap passes false as the second argument, where PointerPressed passes true.
        if (EQdraw.OnMouseDown(currPoint, false))
        {
            UpdateFFT();
        }
    }
    async void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        // Pans are ignored while EQdraw reports isTouched, so panning and point dragging do not
        // run together.
        if(EQdraw.isTouched)
        {
            return;
        }

        bool updated = false;
        if (e.StatusType == GestureStatus.Running)
        {
            int sens = 1;
            isPanning = true;
            if(isPanning)
            {
                // A move counts only when TotalX leaves a band of sens around the last accepted X.
                // With SendPoint.X at 10 and sens at 1, a TotalX of 11.5 passes and becomes the
                // new reference, while 10.8 does not.
                if (e.TotalX > SendPoint.X + sens)
                {
                    SendPoint.X = e.TotalX;
                    await Task.Run(()=>
                    {
                    });
                    updated = true;
                }
                else if (e.TotalX < SendPoint.X - sens)
                {
                    SendPoint.X = e.TotalX;
                    await Task.Run(() => 
                    {
                    });
                    updated = true;
                }
            }
        }
        else if(e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled)
        {
            isPanning = false;
        }
        else if(e.StatusType == GestureStatus.Started)
        {
            isPanning = true;
            // Resets the reference at pan start, so the threshold is measured from where this pan
            // begins.
            SendPoint.X = e.TotalX;
            SendPoint.Y = e.TotalY;

        }
        if(updated)
        {
            await Task.Run(() => 
            {
            });
        }
    }

    async void PinGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        if (e.Status == GestureStatus.Running)
        {
            // A scale of exactly 1.0 means this update carries no zoom change, so it is skipped.
            if (e.Scale == 1.0)
            {
                return;
            }
            await Task.Run(()=>
            {
            });
        }
    }
    public void UpdateData()
    {
        if (XoverView == null)
        {
            return;
        }
        // Sends both filter frequency commands through the view model, then repaints the curves.
        XoverView.UpdateData(EQ_CMD.SET_HPFREQ);
        XoverView.UpdateData(EQ_CMD.SET_LPFREQ);
        DrawFFT();
    }

    /// <summary>
    /// Callback from EQdrawer with the dragged band id in pkindex. Only frequency changes for the
    /// two filter bands are applied; other calls return without effect.
    /// </summary>
    async void onfftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex)
    {

        if (pkindex < 0)
        {
            return;
        }
        tmpPK = pkindex;
        // The pair freqindex -101 with qindex -100 carries no frequency and is ignored. Any other
        // freqindex with qindex -100 is taken as a new frequency.
        if (freqindex == -101 && qindex == -100)
        {
            return;
        }
        if (freqindex != -101 && qindex == -100)
        {
            if(pkindex== HPFband)
            {
                // Only a changed value triggers a redraw and a command, so a repeated callback at
                // the same frequency, such as 120 and then 120 again, does nothing.
                if (XoverView.HPF_Freq != (ushort)freqindex)
                {
                    // RESupdate covers the property write and the redraw, so slider or picker
                    // events raised in that time skip their own DrawFFT.
                    RESupdate = true;
                    XoverView.HPF_Freq = (ushort)freqindex;
                    DrawFFT();
                    XoverView.UpdateData(EQ_CMD.SET_HPFREQ);
                    RESupdate = false;
                }
            }
            else if(pkindex == LPFband)
            {
                if (XoverView.LPF_Freq != (ushort)freqindex)
                {
                    RESupdate = true;
                    XoverView.LPF_Freq = (ushort)freqindex;
                    DrawFFT();
                    XoverView.UpdateData(EQ_CMD.SET_LPFREQ);
                    RESupdate = false;
                }
            }

        }
    }


    /// <summary>
    /// Loads the current high-pass and low-pass parameters into EQdraw through fftGen. It then
    /// invalidates the filter curves, their blocks at indexes BandNum and BandNum + 1, and the
    /// global line. The background and the Q blocks are not repainted.
    /// </summary>
    void DrawFFT()
    {
        fftGen.setEQParam(XoverView.xoverData.HPFband.param, HPFband, EQdraw);
        fftGen.setEQParam(XoverView.xoverData.LPFband.param, LPFband, EQdraw);
        fftGen.setFFTAdapter(EQdraw);
        grvWaveBand[BandNum].Invalidate();
        grvWaveBand[BandNum+1].Invalidate();
        grvMainBlock[BandNum].Invalidate();
        grvMainBlock[BandNum+1].Invalidate();
        grvGlobalLine.Invalidate();
    }

    void HPFon_Tapped(object sender, TappedEventArgs e)
    {
        if (!isCreated)
        {
            return;
        }
        // Set_Bypass applies the high-pass bypass command, and the redraw then shows the resulting
        // curve.
        XoverView.Set_Bypass(EQ_CMD.SET_HPBYPASS);
        DrawFFT();
    }
    void LPFon_Tapped(object sender, TappedEventArgs e)
    {
        if (!isCreated)
        {
            return;
        }
        XoverView.Set_Bypass(EQ_CMD.SET_LPBYPASS);
        DrawFFT();
    }
    void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (!isCreated)
        {
            return;
        }
        if(RESupdate)
        {
            return;
        }
        // Redraws from the current view-model values; it is skipped before creation and during
        // programmatic updates.
        DrawFFT();
    }
    private void Picker_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (!isCreated)
        {
            return;
        }
        if (RESupdate)
        {
            return;
        }
        DrawFFT();
    }
    void HPF_INC_Tapped(object sender, TappedEventArgs e)
    {
        // INC acts on xoverData, then UpdateData sends the frequency command and DrawFFT repaints.
        // The other three step buttons keep the same order.
        XoverView.xoverData.INC(EQ_CMD.SET_HPFREQ);
        XoverView.UpdateData(EQ_CMD.SET_HPFREQ);
        DrawFFT();
    }
    void HPF_DEC_Tapped(object sender, TappedEventArgs e)
    {
        XoverView.xoverData.DEC(EQ_CMD.SET_HPFREQ);
        XoverView.UpdateData(EQ_CMD.SET_HPFREQ);
        DrawFFT();
    }
    void LPF_INC_Tapped(object sender, TappedEventArgs e)
    {
        XoverView.xoverData.INC(EQ_CMD.SET_LPFREQ);
        XoverView.UpdateData(EQ_CMD.SET_LPFREQ);
        DrawFFT();
    }
    void LPF_DEC_Tapped(object sender, TappedEventArgs e)
    {
        XoverView.xoverData.DEC(EQ_CMD.SET_LPFREQ);
        XoverView.UpdateData(EQ_CMD.SET_LPFREQ);
        DrawFFT();
    }
}
