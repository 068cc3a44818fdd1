/*
 * Parametric EQ editor view. It loads a module header into a PEQview that becomes the binding
 * context, stacks GraphicsView layers over a gesture grid, and redraws them from an EQfftGenerator
 * fed with each band's parameters. Edits come from mouse pointer events, touch tap, pan and pinch,
 * sliders, step buttons and text prompts. Each edit changes a field of BandView.EQsection, sends
 * it with UpdateData on a background task, then recomputes and redraws that band. RESupdate is
 * raised while the code itself changes bound values, and the handlers that check it ignore the
 * resulting change events. CreateEQ must run before any handler, because EQdraw, EQfftGen and the
 * layer arrays are set up there.
 */
using QuanoTix.ViewModel;
using QuanoTix.Modules.EQfft;
using DSPcore.lib;

namespace QuanoTix.Modules;

public partial class PEQ : ContentView
{
    /// <summary>
    /// Created in CreateEQ with the band count and null until then, so every method that uses it
    /// depends on CreateEQ having run first.
    /// </summary>
    EQfftGenerator? EQfftGen;
    PEQview BandView = new PEQview();
    /// <summary>
    /// Header of the module on screen. CreateEQ compares its DeviceID and IOside with a new header
    /// to choose the reload-only path.
    /// </summary>
    kStruct.tag_module_header moddata = new(0);
    /// <summary>
    /// Band count taken from BandView.EQmaster.eqBandNum. It sizes every per-band layer array and
    /// bounds every band loop and index check.
    /// </summary>
    int BandNum;
    /// <summary>
    /// Raised while this code updates bound values. Slider handlers and
    /// BandSelect_SelectedIndexChanged return early while it is set, so those updates are not read
    /// back as user edits.
    /// </summary>
    bool RESupdate;
    /// <summary>
    /// Set at the end of the first complete CreateEQ. The slider handlers do nothing before that,
    /// and the reload-only path requires it.
    /// </summary>
    bool isCreated;
    EQdrawer EQdraw;
    /// <summary>
    /// When false, dragging on the graph changes only frequency, and gaindex from the drawer is
    /// ignored.
    /// </summary>
    public bool EnableGain = true;
    /// <summary>
    /// Together with tmpBandNum, this decides whether CreateEQ clears grdGraph and rebuilds the
    /// layers. That happens when no graph exists yet or when the band count differs from the last
    /// build.
    /// </summary>
    bool GraphCreated;
    int tmpBandNum;
    int tmpPK;
    /// <summary>
    /// True during a pan gesture. Pointer moves are dropped while it is set, so a touch drag is not
    /// also handled as a mouse move. Pan completion, cancellation or a tap clears it.
    /// </summary>
    bool isPanning;

    GraphicsView grvBackground = new GraphicsView();
    /// <summary>
    /// Zero-length until CreateGraph sizes these to BandNum. grvQblock entries stay null when Q
    /// blocks are not drawn.
    /// </summary>
    GraphicsView[] grvWaveBand = new GraphicsView[0];
    GraphicsView[] grvQblock = new GraphicsView[0];
    GraphicsView[] grvMainBlock = new GraphicsView[0];
    GraphicsView grvGlobalLine = new GraphicsView();
    /// <summary>
    /// All four recognizers go on grdGesture. That grid is added to grdGraph after the drawing
    /// layers, so it sits on top and receives input.
    /// </summary>
    PointerGestureRecognizer Pgesture = new PointerGestureRecognizer();
    TapGestureRecognizer Tgesture = new TapGestureRecognizer();
    PanGestureRecognizer PanGesture = new PanGestureRecognizer();
    Microsoft.Maui.Controls.PinchGestureRecognizer PinGesture = new Microsoft.Maui.Controls.PinchGestureRecognizer();
    Grid grdGesture = new Grid();
    Point currPoint = new Point(0, 0);
    /// <summary>
    /// Pan TotalX at the last frequency step. A new step fires only when TotalX moves more than one
    /// unit away from it.
    /// </summary>
    Point SendPoint = new Point(0, 0);

    /// <summary>
    /// Wires the gestures but builds nothing. CreateEQ must be called before any gesture or control
    /// event, since EQdraw and the layers do not exist yet.
    /// </summary>
    public PEQ()
	{
		InitializeComponent();

        // Mouse
        Pgesture.PointerMoved += PointerGestureRecognizer_PointerMoved;
        Pgesture.PointerPressed += PointerGestureRecognizer_PointerPressed;
        Pgesture.PointerReleased += PointerGestureRecognizer_PointerReleased;
        grdGesture.GestureRecognizers.Add(Pgesture);

        // Touch
        Tgesture.Tapped += TapGestureRecognizer_Tapped;
        grdGesture.GestureRecognizers.Add(Tgesture);
        PanGesture.PanUpdated+=PanGestureRecognizer_PanUpdated;
        grdGesture.GestureRecognizers.Add(PanGesture);
        PinGesture.PinchUpdated+=PinGesture_PinchUpdated;
        grdGesture.GestureRecognizers.Add(PinGesture);


        // Default
        GraphCreated = false;
	}
    /// <summary>
    /// Wires the same gestures as the parameterless constructor, then builds the view as a fresh
    /// module.
    /// </summary>
    public PEQ(kStruct.tag_module_header hdr)
    {
        InitializeComponent();

        // Mouse
        Pgesture.PointerMoved += PointerGestureRecognizer_PointerMoved;
        Pgesture.PointerPressed += PointerGestureRecognizer_PointerPressed;
        Pgesture.PointerReleased += PointerGestureRecognizer_PointerReleased;
        grdGesture.GestureRecognizers.Add(Pgesture);

        // Touch
        Tgesture.Tapped += TapGestureRecognizer_Tapped;
        grdGesture.GestureRecognizers.Add(Tgesture);
        PanGesture.PanUpdated += PanGestureRecognizer_PanUpdated;
        grdGesture.GestureRecognizers.Add(PanGesture);
        PinGesture.PinchUpdated+=PinGesture_PinchUpdated;
        grdGesture.GestureRecognizers.Add(PinGesture);

        // Update
        CreateEQ(hdr,false);
        // Cleared after CreateEQ has set it. The next full CreateEQ therefore clears grdGraph and
        // rebuilds the layers even if the band count is unchanged.
        GraphCreated = false;
    }
    /// <summary>
    /// Two paths. With sameModule set, an earlier build done, and a matching DeviceID and IOside,
    /// it only reloads band data into the existing BandView, drawer and generator. Otherwise it
    /// rebuilds the view model link, generator and drawer, and rebuilds the layers if needed. Both
    /// paths select band 0, push every band's parameters and redraw everything. RESupdate is held
    /// throughout so bound controls that change during the reload are ignored.
    /// </summary>
    public void CreateEQ(kStruct.tag_module_header hdr,bool sameModule)
    {
        RESupdate = true;
        if ((isCreated) && (sameModule) && ((moddata.DeviceID == hdr.DeviceID) && (moddata.IOside == hdr.IOside)))
        {
            BandView.GetEQdata(hdr);
            BindingContext = BandView;
            BandView.UpdateData(kStruct.EQ_CMD.NONE);
            BandView.SetSelect(0);
            SetEQdata();
            EQdraw.setActiveBand(0);
            DrawFFT();
            RESupdate = false;
            return;
        }
 
        // Full path: the new header replaces moddata, so later reload-only checks compare against
        // it.
        moddata = hdr;
        BandView.GetEQdata(moddata);
        BindingContext = BandView;
        BandNum = BandView.EQmaster.eqBandNum; //Display Value

        BandView.UpdateData(kStruct.EQ_CMD.NONE);
        BandView.SetSelect(0); //Selection Value

        // EQfft
        EQfftGen = new EQfftGenerator(BandNum);

        // Layers are removed only when they will be rebuilt below. Otherwise the existing
        // GraphicsViews stay in the grid.
        if((!GraphCreated) || (tmpBandNum != BandNum))
        {
            grdGraph.Children.Clear();
        }
        // A fresh drawer per full load. Its two events are hooked here, and InitialDrawData runs
        // before CreateGraph reads its drawables.
        EQdraw = new EQdrawer();
        EQdraw.BandNumber = BandNum;
        EQdraw.isHasHLPF = false;
        EQdraw.DrawQblock = true;
        // For the AirDrop software type no Q block layers are made. Every later access to
        // grvQblock is guarded by DrawQblock.
        if(kStruct.SWtype == kStruct.SoftwareType.AirDrop)
        {
            EQdraw.DrawQblock = false;
        }
        EQdraw.onActiveSelectBlockEvent += new EQdrawer.activeSelectBlock(ActiveSelChanged);
        EQdraw.onFFTMouseMoveEvent +=new EQdrawer.fftDrawMouseMove(onfftDrawMouseMove);
        EQdraw.InitialDrawData();

        // Example: first call with 8 bands builds the layers. A later call with 8 bands and
        // GraphCreated still true skips the rebuild. A call with 10 bands rebuilds them.
        if ((!GraphCreated)||(tmpBandNum != BandNum))
        {
            GraphCreated = true;
            tmpBandNum = BandNum;
            CreateGraph();
            grdGraph.Children.Add(grdGesture);
        }
        // Parameters are loaded into the generator before DrawFFT hands it the drawer and
        // invalidates the layers.
        SetEQdata();
        DrawFFT();
        RESupdate = false;
        isCreated = true;
    }
    /// <summary>
    /// Adds layers in back-to-front order: background, each band's wave layer, the global line, the
    /// Q blocks, then the main blocks. Because later Grid children draw above earlier ones, the
    /// main blocks end up topmost under the gesture grid. It also fills EQdraw.Dband, DqBlock and
    /// DmainBlock for indexes 0 to BandNum-1.
    /// </summary>
    private void CreateGraph()
    {
        grvBackground.Drawable = EQdraw.DBackGround;
        grdGraph.Children.Add(grvBackground);

        // band
        grvWaveBand = new GraphicsView[BandNum];
        grvQblock = new GraphicsView[BandNum];
        grvMainBlock = new GraphicsView[BandNum];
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

        // Q block
        if(EQdraw.DrawQblock)
        {
            for (int i = 0; i < BandNum; i++)
            {
                grvQblock[i] = new GraphicsView();
                EQdraw.DqBlock[i] = new EQblockQ(i);
                grvQblock[i].Drawable = EQdraw.DqBlock[i];
                grdGraph.Children.Add(grvQblock[i]);
            }
        }
        // Main
        for (int i = 0; i < BandNum; i++)
        {
            grvMainBlock[i] = new GraphicsView();
            EQdraw.DmainBlock[i] = new EQmainBlock(i);
            grvMainBlock[i].Drawable = EQdraw.DmainBlock[i];
            grdGraph.Children.Add(grvMainBlock[i]);
        }
    }
    // Update
    public void UpdateLink()
    {
        // Passes the call straight to the view model.
        BandView.UpdateLink();
    }
    /// <summary>
    /// Recomputes every band from BandView and redraws, then refreshes the bound data. RESupdate is
    /// raised around this so controls that change are not sent back as edits.
    /// </summary>
    public void UpdateEQ()
    {
        RESupdate = true;
        DrawEQ();
        BandView.UpdateData(kStruct.EQ_CMD.NONE);
        RESupdate = false;
    }
    /// <summary>
    /// Invalidates only and never recomputes. While the drawer reports a touch, it redraws just the
    /// active band's layers plus the global line. Otherwise it redraws the Q and main blocks of
    /// every band, but not the wave layers or the global line.
    /// </summary>
    private void UpdateFFT()
    {
        if(EQdraw.isTouched)
        {
            int tmp = EQdraw.activeSelectBlockIndex;
            grvWaveBand[tmp].Invalidate();
            if (EQdraw.DrawQblock)
            {
                grvQblock[tmp].Invalidate();
            }
            grvMainBlock[tmp].Invalidate();
            grvGlobalLine.Invalidate();
        }
        else
        {
            for (int i = 0; i < BandNum; i++)
            {
                if (EQdraw.DrawQblock)
                {
                    grvQblock[i].Invalidate();
                }
                grvMainBlock[i].Invalidate();
            }
        }
    }
    /// <summary>
    /// Invalidates one band's layers and the global line without recomputing anything.
    /// </summary>
    private void UpdateFFT(int band)
    {
        grvWaveBand[band].Invalidate();
        if (EQdraw.DrawQblock)
        {
            grvQblock[band].Invalidate();
        }
        grvMainBlock[band].Invalidate();
        grvGlobalLine.Invalidate();
    }
    private void DrawEQ()
    {
        SetEQdata();
        DrawFFT();
    }
    /// <summary>
    /// Single-band version: only that band's parameters go to the generator. Unlike the full
    /// SetEQdata, UpdateEQband is not called.
    /// </summary>
    private void DrawEQ(int band)
    {
        SetEQdata(band);
        DrawFFT(band);
    }

    /// <summary>
    /// Refreshes each section with UpdateEQband and then passes its param to the generator with its
    /// band index and the drawer.
    /// </summary>
    private void SetEQdata()
    {
        for (int i = 0; i < BandNum; i++)
        {
            BandView.EQsection[i].UpdateEQband();
            EQfftGen.setEQParam(BandView.EQsection[i].EQbandData.param, i, EQdraw);
        }
    }
    private void SetEQdata(int band)
    {
        EQfftGen.setEQParam(BandView.EQsection[band].EQbandData.param, band, EQdraw);
    }
    /// <summary>
    /// Hands the drawer to the generator and then invalidates every layer except the background.
    /// </summary>
    private void DrawFFT()
    {
        EQfftGen.setFFTAdapter(EQdraw);
        for (int i = 0; i < BandNum; i++)
        {
            grvWaveBand[i].Invalidate();
            if (EQdraw.DrawQblock)
            {
                grvQblock[i].Invalidate();
            }
            grvMainBlock[i].Invalidate();
        }

        grvGlobalLine.Invalidate();
    }
    
    /// <summary>
    /// Only the changed band's wave layer is redrawn. The Q and main blocks of all bands and the
    /// global line are redrawn as well.
    /// </summary>
    private void DrawFFT(int band)
    {
        EQfftGen.setFFTAdapter(EQdraw);
        grvWaveBand[band].Invalidate();
 
        for (int i = 0; i < BandNum; i++)
        {
            if (EQdraw.DrawQblock)
            {
                grvQblock[i].Invalidate();
            }
            grvMainBlock[i].Invalidate();
        }
        grvGlobalLine.Invalidate();
    }

    // FFT Event
    private void ActiveSelChanged(int band)
    {
        RESupdate = true;
        BandView.SetSelect(band);
        for (int i = 0; i < BandNum; i++)
        {
            grvMainBlock[i].Invalidate();
        }
        RESupdate = false;
    }
    /// <summary>
    /// Drag callback from the drawer. Indexes outside 0..BandNum-1 are dropped. A freqindex of -101
    /// with a qindex other than -100 sets q_idx. A qindex of -100 with a freqindex other than -101
    /// sets freq_idx and, if EnableGain, gain_idx. Any other mix only redraws. Example: (40, 3,
    /// -100, 1) sets band 1 to freq_idx 40 and gain_idx 3, sends Freq, then sends Gain.
    /// </summary>
    private async void onfftDrawMouseMove(int freqindex,int gaindex, int qindex, int pkindex)
    {
        if (pkindex < 0 || pkindex >= BandNum)
        {
            return;
        }
        tmpPK = pkindex;
        RESupdate = true;
        if (freqindex==-101 && qindex != -100)
        {
            BandView.EQsection[pkindex].q_idx = qindex;
            // Sent on the thread pool and awaited, so the redraw below comes after the send.
            // RESupdate stays raised during the await.
            await Task.Run(() =>
            {
                BandView.UpdateData(pkindex,kStruct.EQ_CMD.LPeq);
            });
        }
        else if (freqindex != -101 && qindex == -100)
        {
            // Always true here, since the guard at the top already limits pkindex.
            if(pkindex < BandNum)
            {
                BandView.EQsection[pkindex].freq_idx = (ushort)freqindex;
                if (EnableGain) BandView.EQsection[pkindex].gain_idx = (short)gaindex;
                await Task.Run(() =>
                {
                    BandView.UpdateData(pkindex, kStruct.EQ_CMD.Freq);
                });
            }
            if ((pkindex < BandNum)&&(EnableGain))
            {
                await Task.Run(() =>
                {
                    BandView.UpdateData(pkindex, kStruct.EQ_CMD.Gain);
                });
            }
        }
        // The flag is cleared before the redraw. Events raised during DrawEQ are therefore handled
        // normally.
        RESupdate = false;
        DrawEQ(pkindex);
    }
    // Value Change
    private void sliGain_ValueChanged(object sender, ValueChangedEventArgs e)
    {

    }
    // Mouse
    private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
    {
        if (sender == null)
            return;
        var point = e.GetPosition(sender as View);
        if (point.HasValue)
        {
            currPoint = point.Value;
            EQdraw.OnMouseUp(currPoint);
        }
    }
    /// <summary>
    /// Passes true as the second argument, as PointerPressed does, while the tap path passes false.
    /// Redraws only when the drawer returns true.
    /// </summary>
    private void PointerGestureRecognizer_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (sender == null)
            return;
        if (isPanning==true)
            return;
        var point = e.GetPosition(sender as View);//allview
        if (point.HasValue)
        {
            currPoint = point.Value;
            if (EQdraw.OnMouseMove(currPoint,true)==true)
                UpdateFFT();
        }
    }
    private void PointerGestureRecognizer_PointerPressed(object? sender, PointerEventArgs e)
    {
        if (sender == null)
            return;
        var point = e.GetPosition(sender as View);//allview
        if (point.HasValue)
        {
            currPoint = point.Value;
            if (EQdraw.OnMouseDown(currPoint,true) == true)
                UpdateFFT();
        }
    }
    /// <summary>
    /// Ends the drag in the drawer. No redraw happens here.
    /// </summary>
    private void PointerGestureRecognizer_PointerReleased(object? sender, PointerEventArgs e)
    {
        var point = e.GetPosition(sender as View);//allview
        if (point.HasValue)
        {
            currPoint = point.Value;
            EQdraw.OnMouseUp(currPoint);
        }
    }
    /// <summary>
    /// Clears isPanning so pointer moves are handled again, then feeds the tap to the drawer as a
    /// press with false as the second argument.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        if(sender == null)
            return;
        isPanning = false;
        var point = e.GetPosition(sender as View);
        if (point.HasValue)
        {
            currPoint = point.Value;
            if (EQdraw.OnMouseDown(currPoint,false) == true)
                UpdateFFT();
        }
    }
    /// <summary>
    /// Pan steps the active band's frequency. It is ignored while the drawer holds a touch, since
    /// dragging a block is handled by the pointer path. Each Running event moves at most one index,
    /// however far TotalX jumped. Example: Started at 0, Running at 0.5 does nothing, 1.6
    /// increments and stores 1.6, 1.0 does nothing, and 0.5 decrements.
    /// </summary>
    private async void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        int idx;

        if (EQdraw.isTouched)
            return;
        bool chk = false;
        if (e.StatusType == GestureStatus.Running)
        {
            int cond = 1;
            idx = EQdraw.activeSelectBlockIndex;
            isPanning = true;
            RESupdate = true;
            if (isPanning)
            {
                if(e.TotalX > (SendPoint.X + cond))
                {
                    SendPoint.X = e.TotalX;
                    BandView.EQsection[idx].INC(kStruct.EQ_CMD.Freq);
                    await Task.Run(() =>
                    {
                        BandView.UpdateData(idx,kStruct.EQ_CMD.Freq);
                    });
                    chk = true;
                }
                else if (e.TotalX < (SendPoint.X - cond))
                {
                    SendPoint.X = e.TotalX;
                    BandView.EQsection[idx].DEC(kStruct.EQ_CMD.Freq);
                    await Task.Run(() =>
                    {
                        BandView.UpdateData(idx,kStruct.EQ_CMD.Freq);
                    });
                    chk = true;
                }
            }
            RESupdate = false;
        }
        else if (e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled)
        {
            isPanning = false;
        }
        else if (e.StatusType == GestureStatus.Started)
        {
            isPanning = true;
            SendPoint.X = e.TotalX;
            SendPoint.Y = e.TotalY;
        }
        // Recompute and redraw only after a step was actually sent.
        if (chk == true)
        {
            SetEQdata(EQdraw.activeSelectBlockIndex);
            DrawFFT(EQdraw.activeSelectBlockIndex);
            await Task.Run(() =>
            {
            });
        }
    }
    /// <summary>
    /// Pinch steps the active band's Q index by one per Running event. A scale above 1 decrements
    /// it, below 1 increments it, and exactly 1 is skipped. Example: Scale 1.05 calls DEC.
    /// </summary>
    private async void PinGesture_PinchUpdated(object sender, Microsoft.Maui.Controls.PinchGestureUpdatedEventArgs e)
    {
        if (e.Status == GestureStatus.Running)
        {
            if(e.Scale==1)
            {
                return;
            }
            RESupdate = true;
            if(e.Scale>1)
            {
                BandView.EQsection[EQdraw.activeSelectBlockIndex].DEC(kStruct.EQ_CMD.LPeq);
            }
            else
            {
                BandView.EQsection[EQdraw.activeSelectBlockIndex].INC(kStruct.EQ_CMD.LPeq);
            }
            await Task.Run(() =>
            {
                BandView.UpdateData(EQdraw.activeSelectBlockIndex, kStruct.EQ_CMD.LPeq);
            });
            RESupdate = false;
        }
        // Reached after the awaited send, so the redraw shows the new value.
        if(e.Status == GestureStatus.Running)
        {
            SetEQdata(EQdraw.activeSelectBlockIndex);
            DrawFFT(EQdraw.activeSelectBlockIndex);
        }
    }
    // Common Change Event
    private void KnobSlider_onValueChange(int ID, int value)
    {
        if (BandView.EQsection[ID].gain_idx == value)
            return;
        BandView.EQsection[ID].gain_idx = value;
        EQdraw.setActiveBand(ID);
        Task.Run(() =>
        {
            BandView.UpdateData(ID, kStruct.EQ_CMD.Gain);
        });
        DrawEQ(ID);
    }
    /// <summary>
    /// Only makes ID the active band and redraws it. No value is sent.
    /// </summary>
    private void KnobSlider_onIndexChange(int ID, int value)
    {
        EQdraw.setActiveBand(ID);
        DrawEQ(ID);
    }
    /// <summary>
    /// The band index comes from the slider's ClassId. It is ignored before creation, when the ID
    /// is unparseable or negative, while RESupdate is set, or when the value truncated to short
    /// equals gain_idx. For example, 12.7 becomes 12. Unlike the step and prompt paths, it passes
    /// true as the third UpdateData argument.
    /// </summary>
    private async void Gain_idxChanged(object sender, ValueChangedEventArgs e)
    {
        
        if (!isCreated)
        {
            return;
        }
        Slider slidr = (Slider)sender;
        if (!int.TryParse(slidr.ClassId, out int ID))
            return;
        if(ID<0 || RESupdate==true)
        {
            return;
        }
        if (BandView.EQsection[ID].gain_idx == (short)e.NewValue)
        {
            return;
        }
        BandView.EQsection[ID].gain_idx = (short)e.NewValue;
        await Task.Run(() =>
        {
            BandView.UpdateData(ID, kStruct.EQ_CMD.Gain,true);
        });
        DrawEQ(ID);
    }
    /// <summary>
    /// Same guards as Gain_idxChanged, with the new value truncated to ushort and sent as a Freq
    /// command.
    /// </summary>
    private async void Freq_idxChanged(object sender, ValueChangedEventArgs e)
    {
        if (!isCreated)
        {
            return;
        }
        Slider slidr = (Slider)sender;
        if (!int.TryParse(slidr.ClassId, out int ID))
            return;
        if (ID < 0 || RESupdate == true)
        {
            return;
        }
        if (BandView.EQsection[ID].freq_idx == (ushort)e.NewValue)
        {
            return;
        }
        BandView.EQsection[ID].freq_idx = (ushort)e.NewValue;
        await Task.Run(() =>
        {
            BandView.UpdateData(ID, kStruct.EQ_CMD.Freq,true);
        });
        DrawEQ(ID);
    }
    /// <summary>
    /// Same guards again for q_idx, truncated to ushort and sent as an LPeq command.
    /// </summary>
    private async void Q_idxChanged(object sender, ValueChangedEventArgs e)
    {
        if (!isCreated)
        {
            return;
        }
        Slider slidr = (Slider)sender;
        if (!int.TryParse(slidr.ClassId, out int ID))
            return;
        if (ID < 0 || RESupdate == true)
        {
            return;
        }
        if (BandView.EQsection[ID].q_idx == (ushort)e.NewValue)
        {
            return;
        }
        BandView.EQsection[ID].q_idx = (ushort)e.NewValue;
        await Task.Run(() =>
        {
            BandView.UpdateData(ID, kStruct.EQ_CMD.LPeq,true);
        });
        DrawEQ(ID);
    }
    // Basic Event
    private void BandSelect_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (RESupdate == true)
            return;
        UpdateSelectBand();
    }
    /// <summary>
    /// Example: at band 0 the tap is ignored, so the index never goes below 0.
    /// </summary>
    private void DECbandSelect_Tapped(object sender, TappedEventArgs e)
    {
        if (BandView.SelectionBand <= 0)
            return;
        BandView.SelectionBand--;
        UpdateSelectBand();
    }
    /// <summary>
    /// Example: with 8 bands, a tap at band 7 is ignored, so the index stays within 0..BandNum-1.
    /// </summary>
    private void INCbandSelect_Tapped(object sender, TappedEventArgs e)
    {
        if (BandView.SelectionBand >= (BandNum-1))
            return;
        BandView.SelectionBand++;
        UpdateSelectBand();
    }
    /// <summary>
    /// Syncs the selection into BandView and the drawer under RESupdate, then redraws every main
    /// block.
    /// </summary>
    private void UpdateSelectBand()
    {
        RESupdate = true;
        BandView.SetSelect(BandView.SelectionBand);
        EQdraw.setActiveBand(BandView.SelectionBand);
        for (int i = 0; i < BandNum; i++)
        {
            grvMainBlock[i].Invalidate();
        }
        RESupdate = false;
    }
    private void MasterEQenable_Tapped(object sender, TappedEventArgs e)
    {
        // Assigns the string "flip"; what that does is decided by the MasterEQstate setter.
        BandView.MasterEQstate = "flip";
    }
    /// <summary>
    /// After a Yes answer, resets all bands and refreshes the bound data synchronously on this
    /// thread. It then recomputes every band and redraws everything, all under RESupdate.
    /// </summary>
    private async void ResetEQ_Tapped(object sender, TappedEventArgs e)
    {
        if (Application.Current?.MainPage != null)
            {
                var result = await Application.Current.MainPage.DisplayAlert("EQ Reset", "Do you want to reset EQ?", "Yes", "No");
                if (result)
                {
                    RESupdate = true;
                    BandView.ResetEQ();
                    BandView.UpdateData(kStruct.EQ_CMD.NONE);
                    SetEQdata();
                    DrawFFT();
                    RESupdate = false;
                }
            }
    }
    /// <summary>
    /// One step of the selected band's gain, sent and redrawn. RESupdate stays raised across the
    /// await, so slider or picker change events that arrive meanwhile are ignored. The frequency
    /// and Q step handlers below follow the same pattern.
    /// </summary>
    private async void Gain_INC_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].INC(kStruct.EQ_CMD.Gain);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.Gain);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    private async void Gain_DEC_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].DEC(kStruct.EQ_CMD.Gain);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.Gain);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;

    }
    private async void Freq_INC_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].INC(kStruct.EQ_CMD.Freq);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.Freq);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    private async void Freq_DEC_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].DEC(kStruct.EQ_CMD.Freq);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.Freq);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    private async void Q_INC_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].INC(kStruct.EQ_CMD.LPeq);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.LPeq);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    private async void Q_DEC_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].DEC(kStruct.EQ_CMD.LPeq);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.LPeq);
        });        
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    /// <summary>
    /// Resets only the selected band's gain with RESET_EQ, then sends and redraws.
    /// </summary>
    private async void Gain_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].RESET_EQ(kStruct.EQ_CMD.Gain,true);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.Gain);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    private async void Freq_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].RESET_EQ(kStruct.EQ_CMD.Freq,true);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.Freq);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    private async void Q_Tapped(object sender, TappedEventArgs e)
    {
        RESupdate = true;
        BandView.EQsection[BandView.SelectionBand].RESET_EQ(kStruct.EQ_CMD.LPeq,true);
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.LPeq);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }

    /// <summary>
    /// Prompt for up to 5 numeric characters, prefilled with the current gain text. Cancel returns
    /// null and nothing changes. If StrTOvalue rejects the text, nothing is sent. Otherwise the
    /// value is sent and the band redrawn.
    /// </summary>
    private async void GainSet_Tapped(object sender, TappedEventArgs e)
    {
        if (Application.Current?.MainPage == null)
        {
            return;
        }
        string result = await Application.Current.MainPage.DisplayPromptAsync("Gain Set", "Enter Gain Value", "OK", "Cancel", "0",5,Keyboard.Numeric, BandView.EQsection[BandView.SelectionBand].gain_str);
        if (result == null)
        {
            return;
        }
        if (!BandView.EQsection[BandView.SelectionBand].StrTOvalue(result, kStruct.EQ_CMD.Gain))
        {
            return;
        }
        RESupdate = true;
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.Gain);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    private async void FreqSet_Tapped(object sender, TappedEventArgs e)
    {
        if (Application.Current?.MainPage == null)
        {
            return;
        }
        // Same flow as GainSet_Tapped, but the prefill is the FreqTable entry at the band's
        // current freq_idx.
        string result = await Application.Current.MainPage.DisplayPromptAsync("Freq Set", "Enter Freq Value", "OK", "Cancel", "0",5,Keyboard.Numeric,DSPcore.lib.FFTConstaint.FreqTable[BandView.EQsection[BandView.SelectionBand].freq_idx].ToString());
        if (result == null)
        {
            return;
        }
        if (!BandView.EQsection[BandView.SelectionBand].StrTOvalue(result, kStruct.EQ_CMD.Freq))
        {
            return;
        }
        RESupdate = true;
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.Freq);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }
    private async void QSet_Tapped(object sender, TappedEventArgs e)
    {
        if (Application.Current?.MainPage == null)
        {
            return;
        }
        // Same flow as GainSet_Tapped, prefilled with the band's q_str and sent as an LPeq
        // command.
        string result = await Application.Current.MainPage.DisplayPromptAsync("Q Set", "Enter Q Value", "OK", "Cancel", "0",5,Keyboard.Numeric,BandView.EQsection[BandView.SelectionBand].q_str);
        if (result == null)
        {
            return;
        }
        if (!BandView.EQsection[BandView.SelectionBand].StrTOvalue(result, kStruct.EQ_CMD.LPeq))
        {
            return;
        }
        RESupdate = true;
        await Task.Run(() =>
        {
            BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.LPeq);
        });
        DrawEQ(BandView.SelectionBand);
        RESupdate = false;
    }

    /// <summary>
    /// Acts only when the picker's Tidx differs from the band's EQtype. It then writes Tidx to
    /// type_idx, sends an EQtype command and redraws. There is no RESupdate check on entry.
    /// </summary>
    private async void EQtype_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (BandView.EQsection[BandView.SelectionBand].EQtype != BandView.EQblock.Tidx)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].type_idx = BandView.EQblock.Tidx;
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.EQtype);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
    }
}
