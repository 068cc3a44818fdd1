/*
 * Builds the EQ response curves shown on the EQ graph. setEQParam stores one band's parameters in
 * a 66-slot array and pushes the band's marker data to an EQdrawer. The array holds two channels
 * of 33 slots: slots 31 and 32 are the first channel's high- and low-pass filters, and 64 and 65
 * are the second channel's. A setFFTAdapter call clears the 1024-point sum arrays and has
 * EQfftCalculate turn each active slot into a 1024-point curve. It adds those curves point by
 * point into the upper-line, lower-line and phase sums, then hands the per-slot curves and the
 * sums to the drawer. Parameters must be set before the adapter call, because it reads only what
 * setEQParam stored.
 */
using DSPcore.lib;
using DSPcore.lib.Calculate;

namespace QuanoTix.Modules.EQfft;
public class EQfftGenerator
{
    // EQ band numbers
    private int EQ_BandNum { get; set; }
    
    /// <summary>
    /// 33 slots per channel, and MaxBandX2 sizes every per-slot array for two channels; the band
    /// count must stay at or below 33 so that the EQ_BandNum * 2 indexes fit.
    /// </summary>
    const int EQMax = 33; // except: HPF.LPF
    const int MaxBandX2 = 66;
    /// <summary>
    /// Fixed slots for the first channel's high- and low-pass filters; the second channel's filters
    /// are 33 higher, at 64 and 65.
    /// </summary>
    public const int HPFband = 31; // array index
    public const int LPFband = 32; // array index

    const double DefaultEQffCofA = 0d;

    // core parameter engine
    private EQbandParam[] m_EQParam = new EQbandParam[MaxBandX2];
    // EQ Frequency Response result
    private double[][] s_EQData = new double[MaxBandX2][]; // standard FFT
    /// <summary>
    /// Unlike s_EQData, these entries are not allocated in the constructor; each one is assigned
    /// from a phase calculation before it is read.
    /// </summary>
    private double[][] p_EQData = new double[MaxBandX2][]; // tramsform phase
    
    /// <summary>
    /// Accumulators that every adapter call zeroes and then sums into with +=; without the clear,
    /// each redraw would be added on top of the last.
    /// </summary>
    private double[] gEQData = new double[1024]; // globle core for standard
    private double[] pEQData = new double[1024]; // global phase data
    
    // double Line mode
    private double[] gEQDataII = new double[1024]; 

    /// <summary>
    /// coverfft serves the synchronous overloads and INTcoverfft the threaded one, so background
    /// work uses its own calculator; stateObject serializes the threaded calls.
    /// </summary>
    EQfftCalculate coverfft = new EQfftCalculate();
    private object stateObject = new object();
    EQfftCalculate INTcoverfft = new EQfftCalculate(); // FFT multi-thread calculate

    /// <summary>
    /// Initalize data arry
    /// </summary>
    /// <param name="bandNumber"></param>
    public EQfftGenerator(int bandNumber)
    {
        // Gives every slot a default parameter object and a 1024-point curve, so no slot starts
        // with a null curve before it is first computed.
        EQ_BandNum = bandNumber;

        for (int i = 0; i < MaxBandX2; i++)
        {
            m_EQParam[i] = new EQbandParam();
            s_EQData[i] = new double[1024];
        }
    }
    /// <summary>
    /// Changes only the number of bands the adapter loops over; stored parameters and curves are
    /// left as they are.
    /// </summary>
    public void setBandNum(int BandNUM)
    {
        EQ_BandNum = BandNUM;
    }
    /// <summary>
    /// Assign member to local parameter
    /// </summary>
    /// <param name="param"></param>
    /// <param name="eindex"></param>
    public void setEQParam(EQbandParam param, int eindex, EQdrawer fftD)
    {
        // Indexes of 66 and above are ignored without error.
        if (eindex < MaxBandX2)
        {
            // if not HPF = 31 or LPF = 32
            // include 64, 65
            if (eindex < HPFband)
            {
                // Slots 0 to 30 store param as given, send its frequency, gain and Q to the
                // drawer's marker, and mark the curve flat when ByPass is 1.
                m_EQParam[eindex] = param;
                fftD.setBlockData(param.Freq, param.Gain, param.QValue, eindex);
                fftD.setCureFlat(param.ByPass == 1, eindex);
            }
            // HPF Type Filter
            else
            {
                // Every slot from 31 up, which covers both filter slots and all second-channel
                // slots, stores and draws a new EQbandParam built from param with the flag true,
                // instead of param itself.
                var tmp = new EQbandParam(param, true);
                m_EQParam[eindex] = tmp;
                fftD.setBlockData(tmp.Freq, tmp.Gain, tmp.QValue, eindex);
                fftD.setCureFlat(tmp.ByPass == 1, eindex);
            }
        }
    }
    /// <summary>
    /// Compute entry
    /// </summary>
    public void setFFTAdapter(EQdrawer fftDrawer)
    {
        // The drawer's capabilities are read once per call: whether it has high/low-pass filters
        // and whether it shows a second line.
        bool hasHPF = fftDrawer.isHasHLPF;
        bool isThroughLine = fftDrawer.isSupportMutiLine;

        // Clear out global
        clearWaveEQData();
        // pass both => double switch
        for (int i = 0; i < EQ_BandNum; i++)
        {
            // First channel: each band's magnitude curve is computed and added point by point into
            // gEQData.
            s_EQData[i] = coverfft.calculateEQ_FFT(m_EQParam[i].Gain,
                m_EQParam[i].Freq, m_EQParam[i].QValue, m_EQParam[i].EQtype,
                m_EQParam[i].ByPass);

            for (int j = 0; j < 1024; j++)
            {
                gEQData[j] += s_EQData[i][j];
            }
            // Phase curves are computed only when the drawer shows phase, and only for the first
            // channel.
            if (fftDrawer.isPhase)
            {
                // transform phase (Ch1)
                p_EQData[i] = coverfft.calculateEQ_PHASE(m_EQParam[i].Gain,
                m_EQParam[i].Freq, m_EQParam[i].QValue, m_EQParam[i].EQtype,
                m_EQParam[i].ByPass);
                for (int j = 0; j < 1024; j++)
                {
                    pEQData[j] += p_EQData[i][j];
                }
            }
        }
        // HLPF Restore Compute & Add
        // HLPF Support
        if (hasHPF)
        {
            // Update HighPass
            s_EQData[HPFband] = coverfft.calculateHLPF_FFT(0,
                m_EQParam[HPFband].EQtype, m_EQParam[HPFband].Freq);
            // Update LowPass
            s_EQData[LPFband] = coverfft.calculateHLPF_FFT(1,
                m_EQParam[LPFband].EQtype, m_EQParam[LPFband].Freq);
            
            // Overall H,L offset
            for (int j = 0; j < 1024; j++)
            {
                // Both filter curves join the first-channel sum, so the upper line shows bands and
                // filters together.
                gEQData[j] += s_EQData[HPFband][j];
                gEQData[j] += s_EQData[LPFband][j];
            }
            if (fftDrawer.isPhase)
            {
                // Update HighPass
                p_EQData[HPFband] = coverfft.calculateHLPF_PHASE(0,
                    m_EQParam[HPFband].EQtype, m_EQParam[HPFband].Freq);
                // Update LowPass
                p_EQData[LPFband] = coverfft.calculateHLPF_PHASE(1,
                    m_EQParam[LPFband].EQtype, m_EQParam[LPFband].Freq);
                // Overall H,L offset
                for (int j = 0; j < 1024; j++)
                {
                    pEQData[j] += p_EQData[HPFband][j];
                    pEQData[j] += p_EQData[LPFband][j];
                }
            }
        }
        // check isThloug Line S
        if (isThroughLine)
        {
            // pass both => double switch => Ch2
            for (int i = EQ_BandNum; i < EQ_BandNum * 2; i++)
            {
                // Second-channel bands occupy slots EQ_BandNum to 2 * EQ_BandNum - 1 and sum into
                // gEQDataII, not gEQData.
                s_EQData[i] = coverfft.calculateEQ_FFT(m_EQParam[i].Gain,
                    m_EQParam[i].Freq, m_EQParam[i].QValue, m_EQParam[i].EQtype,
                    m_EQParam[i].ByPass);

                for (int j = 0; j < 1024; j++)
                {
                    gEQDataII[j] += s_EQData[i][j];
                }
            }
            // HLPF Restore Compute & Add ch2
            if (hasHPF)
            {
                // HighPass
                int Filteridx = 64;
                // The second channel's filters use the fixed slots 64 and 65 and add into the
                // lower-line sum.
                s_EQData[Filteridx] = coverfft.calculateHLPF_FFT(0,
                    m_EQParam[Filteridx].EQtype, m_EQParam[Filteridx].Freq);
                
                for (int j = 0; j < 1024; j++)
                {
                    gEQDataII[j] += s_EQData[Filteridx][j];
                }
                // LowPass
                Filteridx = 65;
                s_EQData[Filteridx] = coverfft.calculateHLPF_FFT(1,
                    m_EQParam[Filteridx].EQtype, m_EQParam[Filteridx].Freq);
                for (int j = 0; j < 1024; j++)
                {
                    gEQDataII[j] += s_EQData[Filteridx][j];
                }
            }
        }
        // Copy from raw data
        for (int i = 0; i < EQ_BandNum * 2; i++)
        {
            // Hands the drawer every slot below 2 * EQ_BandNum; when filters exist, slots 31 and
            // 32 are then sent again.
            fftDrawer.set_CurveEQData(i, s_EQData[i]);
        }
        if (hasHPF)
        {
            fftDrawer.set_CurveEQData(HPFband, s_EQData[HPFband]);
            fftDrawer.set_CurveEQData(LPFband, s_EQData[LPFband]);
        }
        // The one-argument call feeds the upper line; the lower line is sent with index 1, and
        // only when the drawer shows a second line.
        fftDrawer.setGlobalEQData(gEQData); // upper line
        // Trigger redraw
        if (isThroughLine)
        {
            fftDrawer.setGlobalEQData(gEQDataII, 1); // low line
        }

        if (fftDrawer.isPhase)
        {
            // The phase sum is sent only by this overload and the FIR one; the threaded overload
            // never sends phase.
            fftDrawer.setGlobalPhaseData(pEQData); // plot phase data
        }
    }

    // Anti-Freeze
    public void setFFTAdapter(EQdrawer fftDrawer, bool Nthread)
    {
        // The drawer flags are read on the calling thread before the worker starts, so the worker
        // uses their values as they stood at the call.
        bool hasHPF = fftDrawer.isHasHLPF;
        bool isThroughLine = fftDrawer.isSupportMutiLine;

        // Runs the synchronous overload's magnitude pipeline on a new thread and returns at once;
        // no phase curves are computed here.
        new Thread(() =>
        {
            // The lock keeps overlapping threaded calls from interleaving on the shared arrays.
            // Their results reach the drawer in whatever order the threads take the lock, and the
            // drawer methods run on the worker thread.
            lock (stateObject) // Locking for concurrent
            {
                // Clear out global
                clearWaveEQData();
                // pass both => double switch
                for (int i = 0; i < EQ_BandNum; i++)
                {
                    // already use new object
                    s_EQData[i] = INTcoverfft.calculateEQ_FFT(m_EQParam[i].Gain,
                        m_EQParam[i].Freq, m_EQParam[i].QValue, m_EQParam[i].EQtype,
                        m_EQParam[i].ByPass);

                    for (int j = 0; j < 1024; j++)
                    {
                        gEQData[j] += s_EQData[i][j];
                    }
                }
                // HLPF Restore Compute & Add
                if (hasHPF)
                {
                    s_EQData[HPFband] = INTcoverfft.calculateHLPF_FFT(0,
                        m_EQParam[HPFband].EQtype, m_EQParam[HPFband].Freq);
                    s_EQData[LPFband] = INTcoverfft.calculateHLPF_FFT(1,
                        m_EQParam[LPFband].EQtype, m_EQParam[LPFband].Freq);
                    for (int j = 0; j < 1024; j++)
                    {
                        gEQData[j] += s_EQData[HPFband][j];
                        gEQData[j] += s_EQData[LPFband][j];
                    }
                }
                // check isThloug Line S
                if (isThroughLine)
                {
                    // pass both => double switch => Ch2
                    for (int i = EQ_BandNum; i < EQ_BandNum * 2; i++)
                    {
                        s_EQData[i] = INTcoverfft.calculateEQ_FFT(m_EQParam[i].Gain,
                            m_EQParam[i].Freq, m_EQParam[i].QValue, m_EQParam[i].EQtype,
                            m_EQParam[i].ByPass);

                        for (int j = 0; j < 1024; j++)
                        {
                            gEQDataII[j] += s_EQData[i][j];
                        }
                    }
                    // HLPF Restore Compute & Add ch2
                    if (hasHPF)
                    {
                        // HighPass
                        int Filteridx = 64;
                        s_EQData[Filteridx] = INTcoverfft.calculateHLPF_FFT(0,
                            m_EQParam[Filteridx].EQtype, m_EQParam[Filteridx].Freq);
                        for (int j = 0; j < 1024; j++)
                        {
                            gEQDataII[j] += s_EQData[Filteridx][j];
                        }
                        // LowPass
                        Filteridx = 65;
                        s_EQData[Filteridx] = INTcoverfft.calculateHLPF_FFT(1,
                            m_EQParam[Filteridx].EQtype, m_EQParam[Filteridx].Freq);
                        for (int j = 0; j < 1024; j++)
                        {
                            gEQDataII[j] += s_EQData[Filteridx][j];
                        }
                    }
                }
                // Copy from raw data
                for (int i = 0; i < EQ_BandNum * 2; i++)
                {
                    fftDrawer.set_CurveEQData(i, s_EQData[i]);
                }
                if (hasHPF)
                {
                    fftDrawer.set_CurveEQData(HPFband, s_EQData[HPFband]);
                    fftDrawer.set_CurveEQData(LPFband, s_EQData[LPFband]);
                }
                fftDrawer.setGlobalEQData(gEQData); // upper line
                if (isThroughLine)
                {
                    fftDrawer.setGlobalEQData(gEQDataII, 1); // low line
                }
            }
        }).Start();
    }
    /// <summary>
    /// FIR Module entry
    /// </summary>
    /// <param name="fftDrawer"></param>
    /// <param name="impulse"></param>
    /// <param name="bypass"></param>
    /// <param name="sampleRate"></param>
    public void setFFTAdapter(EQdrawer fftDrawer, double[] impulse, byte bypass, int sampleRate)
    {
        // A fresh calculator is created per call; an FIR response uses only slot 0 and the shared
        // sums.
        EQfftCalculate cfft = new EQfftCalculate();

        // Clear out global
        clearWaveEQData();
        // pass both => double switch
        if (bypass == 1)
        {
            // When bypassed, the curve is marked flat and the sums stay zero, so the drawer still
            // receives a cleared global line and, if phase is shown, a cleared phase line.
            fftDrawer.setCureFlat(true, 0);
        }
        else // not Bypass
        {
            // The impulse response's magnitude at the given sample rate becomes the whole
            // response, since no other slot is added.
            s_EQData[0] = cfft.calculateFIR_FFT(impulse, sampleRate);

            for (int j = 0; j < 1024; j++)
            {
                gEQData[j] += s_EQData[0][j];
            }
            // transform phase (Ch1)
            if (fftDrawer.isPhase)
            {
                p_EQData[0] = cfft.calculateFIR_PHASE(impulse, sampleRate);
                for (int j = 0; j < 1024; j++)
                {
                    pEQData[j] += p_EQData[0][j];
                }
            }
        }
        // trigger redraw
        fftDrawer.setGlobalEQData(gEQData); // update with global
        if (fftDrawer.isPhase)
        {
            fftDrawer.setGlobalPhaseData(pEQData); // plot phase data
        }
    }
    /// <summary>
    /// Zeroes all three 1024-point sums; the per-slot curves in s_EQData are left untouched.
    /// </summary>
    public void clearWaveEQData()
    {
        Array.Clear(gEQData, 0, 1024);
        Array.Clear(gEQDataII, 0, 1024);
        Array.Clear(pEQData, 0, 1024);
    }
}
