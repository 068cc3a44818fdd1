/*
 * Shows and edits the bands of an equalizer, each band carrying frequency, gain, Q and type
 * indexes. CreateEQ loads band data into a GEQview view model and binds it. It then stacks drawing
 * layers in grdGraph that paint through an EQdrawer: a background, one curve per band, a global
 * line, one handle block per band, and last a transparent grid that carries the pointer, tap, pan
 * and pinch recognizers. Most edit paths change an index on BandView.EQsection, send it with
 * BandView.UpdateData, push parameters into the EQfftGenerator and invalidate only the affected
 * layers. RESupdate is held true around programmatic updates so the slider and band-picker
 * handlers ignore the value changes those updates cause.
 */
using QuanoTix.Modules.EQfft;
using QuanoTix.ViewModel;
using DSPcore.lib;

namespace QuanoTix.Modules
{
    /// <summary>
    /// Signature of evnTools: it receives the header held in moddata, a module type and a command.
    /// The reset handler raises it with the EQ type and backup/restore commands.
    /// </summary>
    public delegate void ToolsCommand(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd);

    public partial class GEQ : ContentView
    {
        /// <summary>
        /// Raised only by ResetEQ_Tapped, once before and once after the reset. It is null when
        /// nothing subscribes, hence the ?. calls.
        /// </summary>
        public event ToolsCommand? evnTools;
        /// <summary>
        /// Header of the module currently shown. Its DeviceID and IOside decide whether CreateEQ
        /// can take the fast path, and it is the header passed to evnTools.
        /// </summary>
        kStruct.tag_module_header moddata = new kStruct.tag_module_header(0x00);
        
        /// <summary>
        /// Bound as BindingContext. Holds the per-band sections, the selected band and the master
        /// data the band count is read from.
        /// </summary>
        GEQview BandView = new GEQview();
        
        /// <summary>
        /// Created in CreateEQ for BandNum bands; it receives each band's parameters and the drawer
        /// they are drawn with.
        /// </summary>
        EQfftGenerator EQfftGen;

        /// <summary>
        /// When false, canvas drags set frequency only and the band's gain index is left untouched.
        /// </summary>
        public bool EnableGain = true;

        GraphicsView grvBackground = new GraphicsView();            //background graphic
        /// <summary>
        /// Both arrays start empty and are resized to BandNum in CreateEQ, so every band index used
        /// elsewhere must stay below that count.
        /// </summary>
        GraphicsView[] grvWaveBand = new GraphicsView[0];               //wavecurve graphic 
        GraphicsView[] grvMainBlock = new GraphicsView[0];             //mainblockd graphic
        GraphicsView grvGlobalLine = new GraphicsView();             //globalprofile graphic

        /// <summary>
        /// Added last to grdGraph so it lies above all drawings and receives every gesture.
        /// </summary>
        Grid grdGesture = new Grid();
        PointerGestureRecognizer Pgesture = new PointerGestureRecognizer();
        TapGestureRecognizer Tgesture = new TapGestureRecognizer();
        PanGestureRecognizer PanGesture = new PanGestureRecognizer();
        PinchGestureRecognizer PinGesture = new PinchGestureRecognizer();

        /// <summary>
        /// Read from the view model's master data in CreateEQ; it bounds every per-band loop and
        /// index check.
        /// </summary>
        int BandNum;
        /// <summary>
        /// True while the code itself changes bound values. Slider and band-picker handlers return
        /// early while it is set, so a programmatic change is not sent back as a user edit.
        /// </summary>
        bool RESupdate;
        /// <summary>
        /// Set only at the end of a full build in CreateEQ. Slider handlers do nothing until then,
        /// and later calls may take the fast path.
        /// </summary>
        bool isCreated = false;

        /// <summary>
        /// Assigned only in CreateEQ. Gesture and button handlers dereference it, so with the
        /// parameterless constructor CreateEQ must run before any input arrives.
        /// </summary>
        EQdrawer EQdraw;

        byte DrawPass = 0x03;
        /// <summary>
        /// Last pointer position in the gesture grid's coordinates, stored by each pointer and tap
        /// handler before being forwarded to EQdraw.
        /// </summary>
        Point currPoint = new Point(0, 0);
        /// <summary>
        /// Pan offset at which the last frequency step was sent; the pan handler compares e.TotalX
        /// against its X.
        /// </summary>
        Point SendPoint = new Point(0, 0);

        /// <summary>
        /// Wires the four recognizers to grdGesture but builds no graph; CreateEQ has to follow.
        /// </summary>
        public GEQ()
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
        /// <summary>
        /// Same recognizer wiring as the parameterless constructor, then a full build for hdr.
        /// Passing false for sameModule forces the rebuild path.
        /// </summary>
        public GEQ(kStruct.tag_module_header hdr)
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

            CreateEQ(hdr, false);

           
        }
       
        /// <summary>
        /// Builds or refreshes the editor for hdr. With sameModule true and a prior build for the
        /// same DeviceID and IOside, only the data is reloaded, band 0 is selected and the curves
        /// are redrawn, keeping the existing views and the stored moddata. Otherwise the header is
        /// stored, the band count is read again and every layer and drawer is recreated.
        /// </summary>
        public void CreateEQ(kStruct.tag_module_header hdr, bool sameModule)
        {
            RESupdate = true;

            if (isCreated && sameModule && moddata.DeviceID == hdr.DeviceID && moddata.IOside == hdr.IOside)
            {
                // Reloads and rebinds so the view model reflects the device before band 0 is
                // selected in both the view model and the drawer.
                BandView.GetEQdata(hdr);
                this.BindingContext = BandView;
                BandView.UpdateData(kStruct.EQ_CMD.getEQdata);
                BandView.SetSelect(0);
                if (EQdraw != null)
                    EQdraw.setActiveBand(0);
                DrawEQ();
                RESupdate = false;
                return;
            }

            // Stored before GetEQdata so the view model and later evnTools calls use this header.
            moddata = hdr;

            BandView.GetEQdata(moddata);
            this.BindingContext = BandView;
            // Read after GetEQdata, since the count comes from the loaded master data; every
            // per-band array below is sized from it.
            BandNum = BandView.EQmaster.GEQbandNum;
            BandView.UpdateData(kStruct.EQ_CMD.getEQdata);
            BandView.SetSelect(0);
            EQfftGen = new EQfftGenerator(BandNum);

            //create grid control for eqfft cure
            grdGraph.Children.Clear();
            // A new drawer is made on each rebuild. Its two events route canvas selection and
            // drags back into ActiveSelChanged and onfftDrawMouseMove.
            EQdraw = new EQdrawer();
            EQdraw.BandNumber = BandNum;// number of band eqs
            EQdraw.DrawQblock = false;
            EQdraw.isHasHLPF = false;
            EQdraw.onActiveSelectBlockEvent += ActiveSelChanged;
            EQdraw.onFFTMouseMoveEvent += onfftDrawMouseMove;
            EQdraw.InitialDrawData();

            // Children are added in paint order, with later views drawing over earlier ones:
            // background, band curves, global line, handle blocks, then the gesture grid.
            grvBackground.Drawable = EQdraw.DBackGround;
            grdGraph.Children.Add(grvBackground);

            grvWaveBand = new GraphicsView[BandNum];
            grvMainBlock = new GraphicsView[BandNum];
            // draw wavecurve
            for (int n = 0; n < BandNum; n++)
            {
                grvWaveBand[n] = new GraphicsView();
                // Each drawer band object is created together with its view, so grvWaveBand[n] and
                // EQdraw.Dband[n] share band index n.
                EQdraw.Dband[n] = new EQbandDraw(n);
                grvWaveBand[n].Drawable = EQdraw.Dband[n];
                grdGraph.Children.Add(grvWaveBand[n]);
            }

            grvGlobalLine = new GraphicsView();
            grvGlobalLine.Drawable = EQdraw.DglobalLine;
            grdGraph.Children.Add(grvGlobalLine);
            
            for (int n = 0; n < BandNum; n++)
            {
                grvMainBlock[n] = new GraphicsView();
                // Handle blocks are added after the global line so they paint on top of every
                // curve.
                EQdraw.DmainBlock[n] = new EQmainBlock(n);
                grvMainBlock[n].Drawable = EQdraw.DmainBlock[n];
                grdGraph.Children.Add(grvMainBlock[n]);
            }


            grdGraph.Children.Add(grdGesture);

            // The slider handlers check isCreated, so they stay inert during this first draw and
            // the build above.
            DrawEQ();

            isCreated = true;
            RESupdate = false;
        }

        /// <summary>
        /// Forwards to the view model; nothing is redrawn.
        /// </summary>
        public void UpdateLink()
        {
            BandView.UpdateLink();
        }

        /// <summary>
        /// Reloads all band data under RESupdate so bound sliders moving to the new values do not
        /// echo back. The curves are not redrawn here.
        /// </summary>
        public void UpdateBand()
        {
            RESupdate = true;
            BandView.UpdateData(kStruct.EQ_CMD.getEQdata);
            RESupdate = false;
        }

        /// <summary>
        /// Light redraw during a canvas drag. It runs only while EQdraw reports a touch, repaints
        /// the active band's curve and the global line, and leaves the handle blocks as they are.
        /// </summary>
        void UpdateFFT()
        {
            if (EQdraw.isTouched)
            {
                int n = EQdraw.activeSelectBlockIndex;
                grvWaveBand[n].Invalidate();
                grvGlobalLine.Invalidate();
            }
        }

        /// <summary>
        /// Repaints the three layers of one band without recomputing parameters.
        /// </summary>
        void UpdateFFT(int band)
        {
            grvWaveBand[band].Invalidate();
            grvMainBlock[band].Invalidate();
            grvGlobalLine.Invalidate();
        }

        /// <summary>
        /// Full redraw. Every band's parameters are loaded into the generator before the adapter
        /// call and the invalidation, so the repaint uses current values.
        /// </summary>
        private void DrawEQ()
        {
            SetEQdata();
            DrawFFT();
        }
         
        /// <summary>
        /// Used after a single band is edited; the global line is still repainted by DrawFFT(band).
        /// </summary>
        private void DrawEQ(int band)
        {
            SetEQdata(band);
            DrawFFT(band);
        }

        /// <summary>
        /// Copies each band's param from the view model into the generator, with index n matching
        /// the drawer's band n.
        /// </summary>
        private void SetEQdata()
        {
            for (int n = 0; n < BandNum; n++)
                EQfftGen.setEQParam(BandView.EQsection[n].EQbandData.param, n, EQdraw);
        }

        private void SetEQdata(int band)
        {
            EQfftGen.setEQParam(BandView.EQsection[band].EQbandData.param, band, EQdraw);
        }

        /// <summary>
        /// For the GEQ software type, invalidation runs inline on the calling thread. Otherwise
        /// three tasks are queued to the main thread in the order curves, blocks, global line, and
        /// RunSynchronously executes each body there. In that case the method returns before the
        /// repaints happen.
        /// </summary>
        private void DrawFFT()
        {
            EQfftGen.setFFTAdapter(EQdraw);

            if (kStruct.SWtype == kStruct.SoftwareType.GEQ)//FFT processing by Main thread
            {
                for (int n = 0; n < BandNum; n++)
                {
                    grvWaveBand[n].Invalidate();
                    grvMainBlock[n].Invalidate();
                }

                grvGlobalLine.Invalidate();
            }
            else
            {
                Task t1 = new Task(() =>
                {
                    for (int n = 0; n < BandNum; n++)
                    {
                        grvWaveBand[n].Invalidate();
                    }
                });
                MainThread.BeginInvokeOnMainThread(t1.RunSynchronously);

                Task t2 = new Task(() =>
                {
                    for (int n = 0; n < BandNum; n++)
                    {
                        grvMainBlock[n].Invalidate();
                    }
                });
                MainThread.BeginInvokeOnMainThread(t2.RunSynchronously);

                Task t3 = new Task(() =>
                {
                    grvGlobalLine.Invalidate();
                }); 
                MainThread.BeginInvokeOnMainThread(t3.RunSynchronously);
            }
        }

        /// <summary>
        /// Single-band version. The adapter is refreshed, then the band's layers and the global
        /// line are invalidated inline whatever the software type.
        /// </summary>
        private void DrawFFT(int band)
        {
            EQfftGen.setFFTAdapter(EQdraw);

            grvWaveBand[band].Invalidate();
            grvMainBlock[band].Invalidate();
            grvGlobalLine.Invalidate();
        }
        /// <summary>
        /// Handles the drawer's selection event. It syncs the view model selection under RESupdate
        /// and repaints every handle block, so both the old and the new selection repaint.
        /// </summary>
        private void ActiveSelChanged(int band)
        {
            RESupdate = true;

            BandView.SetSelect(band);

            for (int n = 0; n < BandNum; n++)
            {
                grvMainBlock[n].Invalidate();
            }

            RESupdate = false;
        }

        /// <summary>
        /// Handles drags on the canvas. Any pkindex outside 0..BandNum-1 is rejected. freqindex
        /// -101 with qindex other than -100 takes the Q branch. freqindex other than -101 with
        /// qindex -100 takes the frequency branch, which also covers gain when EnableGain is set.
        /// Any other combination sends nothing but still redraws the band.
        /// </summary>
        private async void onfftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex)
        {
            if (pkindex < 0 || pkindex >= BandNum)
                return;

            tmpPK = pkindex;

            if (freqindex == -101 && qindex != -100)//qmove
            {
                RESupdate = true;
                // The index is written on the UI thread and then sent from a background thread;
                // RESupdate stays true across the await.
                BandView.EQsection[pkindex].q_idx = qindex;
                await Task.Run(() =>
                {

                    BandView.UpdateData(pkindex, kStruct.EQ_CMD.q);
                });
                RESupdate = false;
            }
            else if (freqindex != -101 && qindex == -100)
            {
                if (pkindex < BandNum)
                {
                    RESupdate = true;
                    BandView.EQsection[pkindex].freq_idx = (ushort)freqindex;
                    // Gain is stored together with frequency but sent as a second UpdateData,
                    // after the frequency send completes.
                    if (EnableGain) BandView.EQsection[pkindex].gain_idx = (short)gaindex;
                    await Task.Run(() =>
                    {

                        BandView.UpdateData(pkindex, kStruct.EQ_CMD.freq);
                    });
                    
                    RESupdate = false;
                }
                
                if (pkindex < BandNum && EnableGain)
                {
                    RESupdate = true;
                    await Task.Run(() =>
                    {
                        BandView.UpdateData(pkindex, kStruct.EQ_CMD.gain);
                    });
                    RESupdate = false;
                }

            }

            // Runs for every accepted pkindex, including the case where neither branch matched.
            DrawEQ(pkindex);
        }

        private int tmpPK;
        //Control of EQ/////////////////////////////////////////////////////////////////////////////////////////////////
        private void PointerGestureRecognizer_PointerExited(object? sender, PointerEventArgs e)
        {
            if (sender == null)
                return;

            var pos = e.GetPosition((Element)sender);
            if (pos is not null)
            {
                currPoint = (Point)pos;
                EQdraw.OnMouseUp(currPoint);
            }
        }
        bool isPanning = false;
        /// <summary>
        /// Ignored while a pan runs, so the same motion does not both move a handle and step
        /// frequency. OnMouseMove returning true triggers the light redraw.
        /// </summary>
        private void PointerGestureRecognizer_PointerMoved(object? sender, Microsoft.Maui.Controls.PointerEventArgs e)
        {
            if (sender == null)
                return;

            if(isPanning) return;

            var pos = e.GetPosition((Element)sender);
            if (pos != null)
            {
                currPoint = (Point)pos;
                if (EQdraw.OnMouseMove(currPoint, true)) UpdateFFT();
            }
        }

        /// <summary>
        /// Starts a canvas drag with true as the second argument; the tap handler passes false.
        /// </summary>
        private void PointerGestureRecognizer_PointerPressed(object? sender, PointerEventArgs e)
        {
            if (sender == null)
                return;

            var pos = e.GetPosition((Element)sender);
            if (pos != null)
            {
                currPoint = (Point)pos;
                if (EQdraw.OnMouseDown(currPoint, true)) UpdateFFT();
            }
        }

        /// <summary>
        /// Ends the drag in EQdraw; no repaint is issued here.
        /// </summary>
        private void PointerGestureRecognizer_PointerReleased(object? sender, Microsoft.Maui.Controls.PointerEventArgs e)
        {
            
            var pos = e.GetPosition((Element)sender);
            if (pos != null)
            {
                currPoint = (Point)pos;
                EQdraw.OnMouseUp(currPoint);
            }
        }

        /// <summary>
        /// Clears isPanning, then forwards the tap as a mouse-down with false as the second
        /// argument.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
        {
            if (sender == null)
                return;

            isPanning = false;

            var pos = e.GetPosition((Element)sender);
            if (pos != null)
            {
                currPoint = (Point)pos;
                
                if (EQdraw.OnMouseDown(currPoint, false)) UpdateFFT();
            }
        }

        /// <summary>
        /// Horizontal panning steps the active band's frequency by one index per event. Started
        /// stores the origin. Each Running event steps only when TotalX moved more than del from
        /// the last sent X. Starting at 0: TotalX 0.8 sends nothing, 1.5 sends INC and stores 1.5,
        /// 2.2 sends nothing, 3.0 sends another INC. Y is stored but never compared.
        /// </summary>
        private async void PanGestureRecognizer_PanUpdated(object? sender, Microsoft.Maui.Controls.PanUpdatedEventArgs e)
        {
            if (EQdraw.isTouched) //no gesture control while touching
                return;

            bool isupdate = false;
            if (e.StatusType == GestureStatus.Running)
            {
                int del = 1;
                // Captured before the awaits so the send targets the band that was active when the
                // event arrived.
                int actBlock = EQdraw.activeSelectBlockIndex;
                isPanning = true;
                RESupdate = true;
                if (isPanning)
                {
                    if (e.TotalX > SendPoint.X + del)
                    {
                        SendPoint.X = e.TotalX;
                        BandView.EQsection[actBlock].INC(kStruct.EQ_CMD.freq);
                        await Task.Run(() =>
                        {
                            BandView.UpdateData(actBlock, kStruct.EQ_CMD.freq);
                        });
                        isupdate = true;
                       
                    }
                    else if (e.TotalX < SendPoint.X - del)
                    {
                        SendPoint.X = e.TotalX;
                        BandView.EQsection[actBlock].DEC(kStruct.EQ_CMD.freq);
                        await Task.Run(() =>
                        {
                            BandView.UpdateData(actBlock, kStruct.EQ_CMD.freq);
                        });
                        isupdate = true;
                        
                    }
                }
                RESupdate = false;
            }
            else if (e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled)
            {
                // Clears the flag so pointer moves are handled again.
                isPanning = false;
            }
            else if (e.StatusType == GestureStatus.Started)
            {
                isPanning = true;
                SendPoint.X = e.TotalX;
                SendPoint.Y = e.TotalY;
            }
            
            // The redraw follows the send, for the band active at that moment.
            if (isupdate)
            {
                SetEQdata(EQdraw.activeSelectBlockIndex);
                DrawFFT(EQdraw.activeSelectBlockIndex);
                await Task.Run(() =>
                {
                });
            }
        }

        /// <summary>
        /// Each Running update moves Q of the active band by exactly one index, however far the
        /// fingers moved. A scale above 1 decrements, a scale below 1 increments, and exactly 1
        /// returns before any send or redraw.
        /// </summary>
        private async void PinGesture_PinchUpdated(object? sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Running)
            {
                if (e.Scale == 1)
                    return;

                RESupdate = true;
                if (e.Scale > 1) //rise
                {
                    BandView.EQsection[EQdraw.activeSelectBlockIndex].DEC(kStruct.EQ_CMD.q);
                }
                else //fall
                {
                    BandView.EQsection[EQdraw.activeSelectBlockIndex].INC(kStruct.EQ_CMD.q);
                }
                await Task.Run(() =>
                {
                    BandView.UpdateData(EQdraw.activeSelectBlockIndex, kStruct.EQ_CMD.q);
                });
                RESupdate = false;
            }
            // Only Running updates redraw; Started and Completed updates neither send nor redraw.
            if (e.Status == GestureStatus.Running)
            {
                SetEQdata(EQdraw.activeSelectBlockIndex);
                DrawFFT(EQdraw.activeSelectBlockIndex);
            }
        }

        /// <summary>
        /// Knob value path. It is skipped when the gain is unchanged; otherwise it selects the band
        /// in the drawer and sends the gain on a task that is not awaited, then redraws without
        /// waiting for the send.
        /// </summary>
        private void KnobSlider_onValueChange(int ID, int value)
        {
            if (BandView.EQsection[ID].gain_idx == value)
                return;

            BandView.EQsection[ID].gain_idx = value;
            EQdraw.setActiveBand(ID); //to sync with the changes by knob

            Task.Run(() =>
            {
                BandView.UpdateData(ID, kStruct.EQ_CMD.gain);
            });
            DrawEQ(ID);
        }
        /// <summary>
        /// Moves the drawer's active band to ID and redraws it; nothing is sent.
        /// </summary>
        private void KnobSlider_onIndexChange(int ID, int value)
        {
            EQdraw.setActiveBand(ID);
            DrawEQ(ID);
        }

        /// <summary>
        /// Shared slider pattern, also used by Freq_idxChanged and Q_idxChanged. The band index
        /// comes from the slider's ClassId, so a ClassId that is not a non-negative integer is
        /// ignored. Nothing happens before CreateEQ finished or while RESupdate is set. A value
        /// equal to the stored index is dropped so a binding refresh does not send again.
        /// </summary>
        private async void Gain_idxChanged(object? sender, ValueChangedEventArgs e)
        {
            if (!isCreated)
                return;

            if (RESupdate) return;

            var slider = (Slider)sender;
            int ID = -1;
            if (int.TryParse(slider.ClassId, out ID) == false)
                return;

            if (ID < 0) return;
            if (RESupdate) return;

            // The cast truncates the double NewValue, so 12.7 is compared and stored as 12.
            if (BandView.EQsection[ID].gain_idx == (short)e.NewValue) return;

            BandView.EQsection[ID].gain_idx = (short)e.NewValue;

            await Task.Run(() =>
            {
                // fromSlider is passed as true only from the three slider handlers.
                BandView.UpdateData(ID, kStruct.EQ_CMD.gain, fromSlider: true);
            });
            DrawEQ(ID);
        }

        private async void Freq_idxChanged(object? sender, ValueChangedEventArgs e)
        {
            if (!isCreated)
                return;

            if (RESupdate) return;

            var slider = (Slider)sender;
            int ID = -1;
            if (int.TryParse(slider.ClassId, out ID) == false)
                return;

            if (ID < 0) return;
            if (RESupdate) return;

            // Same truncation as for gain, through an unsigned cast.
            if (BandView.EQsection[ID].freq_idx == (ushort)e.NewValue) return;
            
            BandView.EQsection[ID].freq_idx = (ushort)e.NewValue;
            
            await Task.Run(() =>
            {
                BandView.UpdateData(ID, kStruct.EQ_CMD.freq, fromSlider: true);
            });
            DrawEQ(ID);
        }

        private async void Q_idxChanged(object? sender, ValueChangedEventArgs e)
        {
            if (!isCreated)
                return;

            if (RESupdate) return;

            var slider = (Slider)sender;
            int ID = -1;
            if (int.TryParse(slider.ClassId, out ID) == false)
                return;

            if (ID < 0) return;
            if (RESupdate) return;

            if (BandView.EQsection[ID].q_idx == (ushort)e.NewValue)return;
            
            BandView.EQsection[ID].q_idx = (ushort)e.NewValue;
            
            await Task.Run(() =>
            {
                BandView.UpdateData(ID, kStruct.EQ_CMD.q, fromSlider: true);
            });
            DrawEQ(ID);
        }

        /// <summary>
        /// Ignored while RESupdate is set, so a programmatic selection does not loop back through
        /// UpdateSelectBand.
        /// </summary>
        private void BandSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (RESupdate)
                return;

            UpdateSelectBand();
        }

        /// <summary>
        /// Steps the selection down and stops at band 0.
        /// </summary>
        private void DECbandSelect_Tapped(object sender, TappedEventArgs e)
        {
            if (BandView.SelectionBand > 0)
            {
                BandView.SelectionBand--;
                UpdateSelectBand();
            }
        }
        /// <summary>
        /// Steps the selection up and stops at BandNum - 1; with 10 bands, a tap at band 9 does
        /// nothing.
        /// </summary>
        private void INCbandSelect_Tapped(object sender, TappedEventArgs e)
        {
            if (BandView.SelectionBand < BandNum - 1)
            {
                BandView.SelectionBand++;
                UpdateSelectBand();
            }
        }
        /// <summary>
        /// Applies BandView.SelectionBand to the view model and the drawer under RESupdate, so
        /// bound controls refreshing to the new band do not fire their handlers as edits. It then
        /// repaints every handle block.
        /// </summary>
        private void UpdateSelectBand()
        {
            RESupdate = true;
            BandView.SetSelect(BandView.SelectionBand);
            EQdraw.setActiveBand(BandView.SelectionBand);//to sync with the changes by selection
            for (int n = 0; n < BandNum; n++)
            {
                grvMainBlock[n].Invalidate();
            }
            RESupdate = false;
        }

        /// <summary>
        /// Hands the string "flip" to MasterEQstate; the view model's setter decides the outcome.
        /// </summary>
        private void MasterEQenable_Tapped(object sender, TappedEventArgs e)
        {
            BandView.MasterEQstate = "flip";
        }

        /// <summary>
        /// Asks for confirmation on the main page and does nothing when there is no page or the
        /// answer is No. The reset is bracketed by evnTools: DAT_BACK_UP is raised before the view
        /// model is reset and reloaded, and DAT_RESTORE after the full redraw.
        /// </summary>
        private async void ResetEQ_Tapped(object sender, TappedEventArgs e)
        {
            if (Application.Current?.MainPage != null)
            {
                var confirm = await Application.Current.MainPage.DisplayAlert("EQ Reset", "Do you want to reset EQ?", "Yes", "No");
                if (confirm == false) return;

                evnTools?.Invoke(moddata, kStruct.MODULE_TYPE.EQ, kCOMMAND.DAT_BACK_UP);
                RESupdate = true;
                BandView.ResetEQ();
                // Called directly on the UI thread here, not through Task.Run as the per-band
                // edits are.
                BandView.UpdateData(kStruct.EQ_CMD.getEQdata);
                SetEQdata();
                DrawFFT();
                // Awaiting an empty task yields once before RESupdate is cleared.
                await Task.Run(() =>
                {
                });
                RESupdate = false;
                evnTools?.Invoke(moddata, kStruct.MODULE_TYPE.EQ, kCOMMAND.DAT_RESTORE);
            }

        }
        /// <summary>
        /// Step buttons share one pattern: move the selected band's parameter one step with INC or
        /// DEC, send it on a background task, then redraw that band. RESupdate is held throughout
        /// so the bound slider moving does not send a second time.
        /// </summary>
        private async void Gain_INC_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].INC(kStruct.EQ_CMD.gain);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.gain);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
        private async void Gain_DEC_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].DEC(kStruct.EQ_CMD.gain);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.gain);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
        private async void Freq_INC_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].INC(kStruct.EQ_CMD.freq);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.freq);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
        private async void Freq_DEC_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].DEC(kStruct.EQ_CMD.freq);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.freq);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
        private async void Q_INC_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].INC(kStruct.EQ_CMD.q);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.q);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
        private async void Q_DEC_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].DEC(kStruct.EQ_CMD.q);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.q);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
        /// <summary>
        /// Resets the selected band's parameter through RESET_EQ with true, then sends and redraws
        /// it as the step buttons do; Freq_Tapped and Q_Tapped follow the same pattern.
        /// </summary>
        private async void Gain_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].RESET_EQ(kStruct.EQ_CMD.gain, true);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.gain);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
        private async void Freq_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].RESET_EQ(kStruct.EQ_CMD.freq, true);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.freq);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }
        private async void Q_Tapped(object sender, TappedEventArgs e)
        {
            RESupdate = true;
            BandView.EQsection[BandView.SelectionBand].RESET_EQ(kStruct.EQ_CMD.q, true);
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.q);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }

        /// <summary>
        /// Prompts with placeholder "0", a five-character limit and the band's gain text as the
        /// initial value. Cancel returns null and ends the handler; text that StrTOvalue rejects
        /// also ends it without sending.
        /// </summary>
        private async void GainSet_Tapped(object sender, TappedEventArgs e)
        {
            if (Application.Current?.MainPage == null) return;

            var result = await Application.Current.MainPage.DisplayPromptAsync(
                "Gain Set",
                "Enter Gain Value",
                "OK",
                "Cancel",
                "0",
                maxLength: 5,
                keyboard: Keyboard.Numeric,
                BandView.EQsection[BandView.SelectionBand].gain_str);

            if (result is null)
                return;


            if (!BandView.EQsection[BandView.SelectionBand].StrTOvalue(result, kStruct.EQ_CMD.gain))
                return;

            RESupdate = true;
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.gain);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }

        private async void FreqSet_Tapped(object sender, TappedEventArgs e)
        {
            if (Application.Current?.MainPage == null) return;

            // The prefilled frequency is read from FFTConstaint.FreqTable at the band's frequency
            // index rather than from a stored string as for gain and Q.
            string strValue = FFTConstaint.FreqTable[BandView.EQsection[BandView.SelectionBand].freq_idx].ToString();
            var result = await Application.Current.MainPage.DisplayPromptAsync(
                "Freq Set",
                "Enter Freq Value",
                "OK",
                "Cancel",
                "0",
                maxLength: 5,
                keyboard: Keyboard.Numeric,
                strValue);

            if (result is null)
                return;


            if (!BandView.EQsection[BandView.SelectionBand].StrTOvalue(result, kStruct.EQ_CMD.freq))
                return;

            RESupdate = true;
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.freq);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }

        /// <summary>
        /// Same flow as GainSet_Tapped for Q, prefilled with q_str.
        /// </summary>
        private async void QSet_Tapped(object sender, TappedEventArgs e)
        {
            if (Application.Current?.MainPage == null) return;

            var result = await Application.Current.MainPage.DisplayPromptAsync(
                "Q Set",
                "Enter Q Value",
                "OK",
                "Cancel",
                "0",
                maxLength: 5,
                keyboard: Keyboard.Numeric,
                BandView.EQsection[BandView.SelectionBand].q_str);

            if (result is null)
                return;


            if (!BandView.EQsection[BandView.SelectionBand].StrTOvalue(result, kStruct.EQ_CMD.q))
                return;

            RESupdate = true;
            await Task.Run(() =>
            {
                BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.q);
            });
            DrawEQ(BandView.SelectionBand);
            RESupdate = false;
        }


        /// <summary>
        /// Acts only when the selected band's EQtype differs from EQblock.Tidx. It then stores the
        /// new index, sends the type and redraws the band.
        /// </summary>
        private async void EQtype_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BandView.EQsection[BandView.SelectionBand].EQtype != BandView.EQblock.Tidx)
            {
                RESupdate = true;
                BandView.EQsection[BandView.SelectionBand].type_idx = BandView.EQblock.Tidx;

                await Task.Run(() =>
                {
                    BandView.UpdateData(BandView.SelectionBand, kStruct.EQ_CMD.type);
                });
                DrawEQ(BandView.SelectionBand);
                RESupdate = false;
            }
        }


    }
}
