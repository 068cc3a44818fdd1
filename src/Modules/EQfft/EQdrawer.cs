/*
 * Holds the shared coordinate math and pointer handling for the EQ display. Every instance reads
 * and writes one static EQdrawerProperty, so derived drawers such as EQbackground and the hit
 * tests all see the same band frequencies, gains, Q indices, frame size and selection. Screen
 * positions come from a log frequency axis and a linear gain axis. OnMouseDown grabs a band point
 * or Q handle; OnMouseMove either hover-selects or turns drag positions back into table indices
 * reported through onFFTMouseMoveEvent; OnMouseUp clears the grab. InitialDrawData must run before
 * selection changes reach onActiveSelectBlockEvent.
 */
using DSPcore.lib;
using Microsoft.Maui.Graphics;

namespace QuanoTix.Modules.EQfft;

/// <summary>
/// EQ drawer
/// </summary>
public class EQdrawer
{
    public static bool DrawPathEngine = true;
    public EQbackground DBackGround;
    public EQbandDraw[] Dband;
    public EQblockQ[] DqBlock;
    public EQmainBlock[] DmainBlock;
    public EQglobalLine DglobalLine;
    public EQphaseLine DphaseLine;

    /// <summary>
    /// Gain span of the vertical axis: the screen covers -36 to +36, since tmpDiffY / 2 is 36.
    /// </summary>
    private const int tmpDiffY = 72;
    /// <summary>
    /// Width in log-position units shown on screen: log positions 233 to 233 + 783 = 1016 fill the
    /// frame width.
    /// </summary>
    private const int tmpDiffX = 783;
    /// <summary>
    /// Static, so every EQdrawer instance shares one state object, and a change made through one
    /// drawer is seen by all of them.
    /// </summary>
    public static EQdrawerProperty EQDataProperty = new EQdrawerProperty();

    public delegate void fftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex);

    public delegate void fftDrawMouseDown(Point px);

    public delegate void fftDrawMouseUp(Point px);

    public delegate void activeSelectBlock(int index);

    public event fftDrawMouseMove onFFTMouseMoveEvent;
    public event fftDrawMouseDown onFFTMouseDownEvent;
    public event fftDrawMouseUp onFFTMouseUpEvent;
    public event activeSelectBlock onActiveSelectBlockEvent;

    /// <summary>
    /// These properties only forward to the shared EQDataProperty and hold no state of their own.
    /// </summary>
    public bool isHasHLPF { get => EQDataProperty.isHasHLPF; set => EQDataProperty.isHasHLPF = value; }
    public bool isSupportMutiLine { get => EQDataProperty.isSupportMutiLine; set => EQDataProperty.isSupportMutiLine = value; }
    public bool isPhase { get => EQDataProperty.isPhase; set => EQDataProperty.isPhase = value; }
    public int BandNumber { get => EQDataProperty.BandNumber; set => EQDataProperty.BandNumber = value; }

    public bool DrawQblock { get => EQDataProperty.DrawQblock; set => EQDataProperty.DrawQblock = value; }

    public EQdrawer()
    {
    }

    /// <summary>
    /// Allocates the sub-drawer arrays and subscribes to the shared selection-change event. Each
    /// call adds one more subscription, so calling it twice forwards every change twice. Dband gets
    /// BandNumber + 2 slots; the Q and main block arrays get one per slot of both lines
    /// (MaxBandX2).
    /// </summary>
    public void InitialDrawData()
    {
        DBackGround = new EQbackground();
        Dband = new EQbandDraw[BandNumber + 2];
        DqBlock = new EQblockQ[EQDataProperty.MaxBandX2];
        DmainBlock = new EQmainBlock[EQDataProperty.MaxBandX2];
        DglobalLine = new EQglobalLine();
        DphaseLine = new EQphaseLine();
        EQDataProperty.evnActiveSelectBlockIndexChange += activeSelectBlockEvent;
    }

    /// <summary>
    /// Records the frequency and gain as given, but stores the Q as the QVFactorTable position
    /// where searchArray settles, not as the raw value. eindex addresses the 66 shared slots, with
    /// the second line starting at MaxBand.
    /// </summary>
    public void setBlockData(double freq, double gain, double qvalue, int eindex)
    {
        EQDataProperty.FreqTemp[eindex] = freq;
        EQDataProperty.GainTemp[eindex] = gain;
        int tmpqindex = searchArray(EQconstaint.QVFactorTable, EQconstaint.QTableLength, qvalue);
        if (tmpqindex >= 0)
        {
            EQDataProperty.qIndexTemp[eindex] = tmpqindex;
        }
    }

    public void setCureFlat(bool isFlat, int eindex, bool isRedraw = false)
    {
        EQDataProperty.curveFlats[eindex] = isFlat;
    }

    public void set_CurveEQData(int eindex, double[] eData)
    {
        // Only exactly 1024 points are accepted; anything else is ignored without notice.
        if (eData == null || eData.Length != 1024)
        {
            return;
        }
        Array.Copy(eData, 0, EQDataProperty.curvePointArray[eindex], 0, 1024);
    }

    public void setGlobalEQData(double[] gData, int chindex = 0)
    {
        // chindex selects one of the two global curves; a wrong length or channel is silently
        // dropped.
        if (gData == null || gData.Length != 1024 || chindex >= 2 || chindex < 0)
        {
            return;
        }
        Array.Clear(EQDataProperty.PointArray[chindex], 0, 1024);
        Array.Copy(gData, EQDataProperty.PointArray[chindex], 1024);
    }

    public void setGlobalPhaseData(double[] pData, int chindex = 0)
    {
        if (pData == null || pData.Length != 1024 || chindex >= 2 || chindex < 0)
        {
            return;
        }
        Array.Clear(EQDataProperty.PhaseArray[chindex], 0, 1024);
        Array.Copy(pData, EQDataProperty.PhaseArray[chindex], 1024);
    }

    public void setActiveBand(int Band)
    {
        EQDataProperty.activeSelectBlockIndex = Band;
    }

    public bool isTouched { get => EQDataProperty.isTouched; set => EQDataProperty.isTouched = value; }
    private FFT_LINE activeLine { get => EQDataProperty.activeLine; set => EQDataProperty.activeLine = value; }
    private int PKMouseIndex { get => EQDataProperty.PKMouseIndex; set => EQDataProperty.PKMouseIndex = value; }

    public int activeSelectBlockIndex { get => EQDataProperty.activeSelectBlockIndex; set => EQDataProperty.activeSelectBlockIndex = value; }

    /// <summary>
    /// Relays the shared index change to this drawer's own subscribers and drops the old index.
    /// </summary>
    private void activeSelectBlockEvent(int index, int oldidx)
    {
        if (this.onActiveSelectBlockEvent != null)
        {
            onActiveSelectBlockEvent(index);
        }
    }

    /// <summary>
    /// Hit-tests a press against the active line's band points, then against their Q handles. The
    /// first hit sets the grab state and returns true. Hit boxes are squares of ±CaptureRadius
    /// around each centre.
    /// </summary>
    public bool OnMouseDown(Point e, bool touch)
    {
        //Catch the block
        bool result = false;
        isTouched = touch;

        int sIndex = 0;
        int eIndex = 0;
        var blockD = EQDataProperty.DefaultBlockDiameter;
        // The second line's slots sit MaxBand higher in the shared arrays, at 33..65.
        if (EQDataProperty.isSupportMutiLine && activeLine == FFT_LINE.FFTII)
        {
            sIndex = EQDataProperty.MaxBand;
            eIndex = EQDataProperty.MaxBandX2;
        }
        else
        {
            sIndex = 0;
            eIndex = EQDataProperty.MaxBand;
        }
        // With BandNumber 0 the scan starts at the HPF slot, so only the filter points can be
        // caught.
        if (BandNumber == 0) { sIndex += EQDataProperty.HPFband; } //no bands (Xover): only the HPF / LPF points

        for (int k = sIndex; k < eIndex; k++)
        {
            double tmpPX = getBlockPosX(k);
            double tmpPY = getBlockPosY(k);
            if (Math.Abs(tmpPX - e.X) <= EQDataProperty.CaptureRadius
                && Math.Abs(tmpPY - e.Y) <= EQDataProperty.CaptureRadius)
            {
                // Stores the index within its line, so slot 34 on the second line becomes 1.
                PKMouseIndex = k >= EQDataProperty.MaxBand ? k - EQDataProperty.MaxBand : k;
                // Only ordinary bands below MaxBand - 2 (0..30) change the selection; the HPF and
                // LPF slots 31 and 32 are grabbed without selecting.
                if (PKMouseIndex >= 0 && PKMouseIndex < EQDataProperty.MaxBand - 2)
                {
                    EQDataProperty.activeSelectBlockIndex = PKMouseIndex;
                    kStruct.kDebug(DebugType.Critical, "eq band detect index is " + PKMouseIndex);
                }

                this.onFFTMouseDownEvent?.Invoke(e);

                result = true;
                break;
            }

            if (DrawQblock)
            {
                // A handle sits outside the point by one diameter, plus Qdistance, plus
                // QShiftRatio per Q index. With diameter 10, Qdistance 2, ratio 0.4 and Q index
                // 50, the left handle is at px - 32 and the right at px + 32.
                double tmpCallOffset = EQDataProperty.QShiftRatio *
                                       EQDataProperty.qIndexTemp[k];
                var tmpLeft = tmpPX - blockD / 2 - EQDataProperty.Qdistance - blockD / 2 -
                              tmpCallOffset;
                var tmpRight = tmpPX + blockD / 2 + EQDataProperty.Qdistance + blockD / 2 +
                               tmpCallOffset;

                if (Math.Abs(tmpLeft - e.X) <= EQDataProperty.CaptureRadius
                    && Math.Abs(tmpPY - e.Y) <= EQDataProperty.CaptureRadius)
                {
                    // 100 marks the left handle and 101 the right; OnMouseMove reads this to pick
                    // the side.
                    EQDataProperty.QMoveOrignal = 100;
                    EQDataProperty.PKMouSelectingQindex = k >= EQDataProperty.MaxBand ? k - EQDataProperty.MaxBand : k;
                    result = true;
                    break;
                }

                if (Math.Abs(tmpRight - e.X) <= EQDataProperty.CaptureRadius
                    && Math.Abs(tmpPY - e.Y) <= EQDataProperty.CaptureRadius)
                {
                    EQDataProperty.QMoveOrignal = 101;
                    EQDataProperty.PKMouSelectingQindex = k >= EQDataProperty.MaxBand ? k - EQDataProperty.MaxBand : k;
                    result = true;
                    break;
                }
            }

            // After the last used band the index jumps so that the next step lands on HPFband,
            // skipping the empty slots in between.
            if (k == (BandNumber - 1))
            {
                k = EQDataProperty.HPFband - 1;
            }
        }

        return result;
    }

    /// <summary>
    /// Ends any drag by resetting both grab indices to -1, which sends OnMouseMove back to hover
    /// selection.
    /// </summary>
    public void OnMouseUp(Point e)
    {
        isTouched = false;
        PKMouseIndex = -1;
        EQDataProperty.PKMouSelectingQindex = -1;
        onFFTMouseUpEvent?.Invoke(e);
    }

    /// <summary>
    /// Without an active grab it hover-selects the point under the cursor. While a grab is held it
    /// converts the cursor to table indices and reports them, and a move with Mtouch false ends the
    /// drag. The drag paths always return false.
    /// </summary>
    public bool OnMouseMove(Point e, bool Mtouch)
    {
        bool result = false;
        if (!isTouched || (PKMouseIndex == -1 && EQDataProperty.PKMouSelectingQindex == -1))
        {
            int sIndex = 0;
            int eIndex = 0;
            if (EQDataProperty.isSupportMutiLine && activeLine == FFT_LINE.FFTII)
            {
                sIndex = BandNumber;
                eIndex = BandNumber * 2;
            }
            else
            {
                sIndex = 0;
                eIndex = BandNumber;
            }
            for (int k = sIndex; k < eIndex; k++)
            {
                double tmpPX = getBlockPosX(k);
                double tmpPY = getBlockPosY(k);
                if ((Math.Abs(tmpPX - e.X) <= EQDataProperty.CaptureRadius)
                    && (Math.Abs(tmpPY - e.Y) <= EQDataProperty.CaptureRadius))
                {
                    // Maps a second-line slot back to its band number.
                    int tmpIndex = k >= BandNumber ? k - BandNumber : k; //取原始index
                    if (tmpIndex < 0 || tmpIndex >= BandNumber)
                    {
                        break;
                    }

                    // Hovering the band that is already selected returns false without touching
                    // the selection.
                    if (EQDataProperty.activeSelectBlockIndex == tmpIndex)
                    {
                        break;
                    }

                    EQDataProperty.activeSelectBlockIndex = tmpIndex;

                    result = true;
                    break;
                }
            }

            // The filter points are checked after the bands, so a hit there replaces a band picked
            // above.
            if (EQDataProperty.isHasHLPF)
            {
                for (int k = EQDataProperty.HPFband; k <= EQDataProperty.LPFband; k++)
                {
                    double tmpPX = getBlockPosX(k);
                    double tmpPY = getBlockPosY(k);
                    if ((Math.Abs(tmpPX - e.X) <= EQDataProperty.CaptureRadius)
                        && (Math.Abs(tmpPY - e.Y) <= EQDataProperty.CaptureRadius))
                    {
                        {
                            if (k != EQDataProperty.HPFband && k != EQDataProperty.LPFband)
                            {
                                break;
                            }

                            EQDataProperty.activeSelectBlockIndex = k;
                            result = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        if (Mtouch == false)
        {
            isTouched = false;
            PKMouseIndex = -1;
            EQDataProperty.PKMouSelectingQindex = -1;
            return false;
        }

        if ((PKMouseIndex >= 0))
        {
            // Cursor X becomes a frequency, and cursor Y becomes a gain with the active line's
            // master gain removed, since getBlockPosY adds that gain when placing points.
            double tmpX = fftScreenPosXToFreq(e.X);
            double tmpB = 0;
            if (EQDataProperty.isSupportMutiLine && activeLine == FFT_LINE.FFTII)
            {
                tmpB = EQDataProperty.masterGainII;
            }
            else
            {
                tmpB = EQDataProperty.masterGainI;
            }
            double tmpY = fftScreenY_ToLogValueY(e.Y) - tmpB;
            // Both values are snapped to the position in their lookup tables where searchArray
            // settles.
            int tmpindexfreq = searchArray(EQconstaint.FreqTable, EQconstaint.FreqTableLength, tmpX);
            int tmpindexGain = searchArray(EQconstaint.EqGain, EQconstaint.GainTableLength, tmpY);

            if (tmpindexfreq >= 0 && tmpindexfreq < EQconstaint.FreqTableLength &&
                tmpindexGain >= 0 && tmpindexGain < EQconstaint.GainTableLength)
            {
                if (EQDataProperty.isHasHLPF)
                {
                    // HPF and LPF points move only in frequency; their gain index is pinned to the
                    // middle of the table.
                    if (PKMouseIndex == EQDataProperty.HPFband || PKMouseIndex == EQDataProperty.LPFband)
                    {
                        tmpindexGain = EQDataProperty.HalfGain;
                    }
                }

                if (this.onFFTMouseMoveEvent != null)
                {
                    // A frequency and gain drag sends -100 in the Q slot instead of a Q index.
                    this.onFFTMouseMoveEvent(tmpindexfreq, tmpindexGain, -100, PKMouseIndex);
                    result = false;
                }
            }
        }

        if (EQDataProperty.PKMouSelectingQindex >= 0 && DrawQblock)
        {
            int _PKMouSelectQindex = EQDataProperty.PKMouSelectingQindex;
            if (EQDataProperty.isSupportMutiLine && activeLine == FFT_LINE.FFTII)
            {
                // Q grab indices are stored within a line, so the second line needs the MaxBand
                // offset to find its point.
                _PKMouSelectQindex += EQDataProperty.MaxBand;
            }
            double _px = getBlockPosX(_PKMouSelectQindex);
            double _cposX = 0;
            if (EQDataProperty.QMoveOrignal == 100 || EQDataProperty.QMoveOrignal == 101)
            {
                if (EQDataProperty.QMoveOrignal == 100)
                {
                    // The reference point is where the handle would sit at Q index 0, without any
                    // Q offset.
                    _cposX = _px - EQDataProperty.BlockDiameter - EQDataProperty.Qdistance;
                }
                else
                {
                    _cposX = _px + EQDataProperty.BlockDiameter + EQDataProperty.Qdistance;
                }

                // Gives the distance from the zero-Q handle position in Q steps. For px 200, the
                // left reference is 188; a cursor at 168 gives (168 - 188) / 0.4 = -50, so Q index
                // 50. Dragging past the point's side clamps to 0, and limitQvalue keeps the result
                // within 0..MaxQvalue.
                double tmpfInt = (e.X - _cposX) / EQDataProperty.QShiftRatio;

                if (EQDataProperty.QMoveOrignal == 100 && tmpfInt > 0)
                {
                    tmpfInt = 0;
                }

                if (EQDataProperty.QMoveOrignal == 101 && tmpfInt < 0)
                {
                    tmpfInt = 0;
                }

                tmpfInt = Math.Abs(Math.Round(tmpfInt));
                int newqindex = limitQvalue((int)tmpfInt);

                if (this.onFFTMouseMoveEvent != null)
                {
                    // A Q drag sends -101 and -102 in the frequency and gain slots instead of
                    // table indices.
                    this.onFFTMouseMoveEvent(-101, -102, newqindex, EQDataProperty.PKMouSelectingQindex);
                    result = false;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Thins a polyline by dropping the interior points of runs with equal Y. It keeps each run's
    /// first and last point, every point where Y changes, and always the last source point. Y
    /// values 5, 5, 5, 7, 8 keep points 0, 2, 3 and 4. Fewer than two points give an empty array.
    /// </summary>
    public static Point[] ArrangeDrawPoint(Point[] src)
    {
        List<Point> newlist = new List<Point>();
        bool isStart = true;
        int maxIndex = src.Length - 1;
        if (maxIndex < 1)
        {
            return new Point[0];
        }

        for (int k = 0; k < maxIndex; k++)
        {
            if ((src[k].Y == src[k + 1].Y) && k < maxIndex)
            {
                if (isStart)
                {
                    newlist.Add(src[k]);
                    isStart = false;
                }
            }
            else
            {
                if (!isStart)
                {
                    newlist.Add(src[k]);
                    isStart = true;
                }
                else
                {
                    newlist.Add(src[k]);
                }
            }
        }

        newlist.Add(src[maxIndex]);

        return newlist.ToArray();
    }

    /// <summary>
    /// True when the point lies inside the current frame, edges included.
    /// </summary>
    public bool isPointInRect(Point pt)
    {
        return 0 <= pt.X && pt.X <= EQDataProperty.frmWX && 0 <= pt.Y && pt.Y <= EQDataProperty.frmHY;
    }

    /// <summary>
    /// Gain -36 maps to the bottom (frmHY), 0 to the middle and +36 to the top (0); values outside
    /// ±36 land off screen.
    /// </summary>
    public double logValue_ToFFTScreenY(double y)
    {
        return EQDataProperty.frmHY - (EQDataProperty.frmHY * (y - tmpDiffY / 2 * -1) / tmpDiffY);
    }

    public float FlogValue_ToFFTScreenY(float y)
    {
        return EQDataProperty.frmHY - (EQDataProperty.frmHY * (y - tmpDiffY / 2 * -1) / tmpDiffY);
    }

    public double logValue_ToPHASEScreenY(double y)
    {
        return EQDataProperty.frmHY - (EQDataProperty.frmHY * (y - tmpDiffY / 2 * -1) / tmpDiffY);
    }

    /// <summary>
    /// Log position 233 maps to x = 0 and 1016 to x = frmWX; lower positions give a negative x.
    /// </summary>
    public double logPosXToFFTScreenPos(double x)
    {
        return (EQDataProperty.frmWX * (x - 233) / tmpDiffX);
    }

    /// <summary>
    /// Log scale over 0..1024: frequency 1 maps to 0 and 24000 to 1024. 1000 maps to about 701,
    /// which lands at about 0.6 of the screen width.
    /// </summary>
    public static double freqToLogPosX(double freq)
    {
        return (Math.Log10(freq) / Math.Log10(24000)) * 1024;
    }

    public double getBlockPosX(int eindex)
    {
        return freqToFFTScreenPosX(EQDataProperty.FreqTemp[eindex]);
    }

    public double getBlockPosY(int eindex)
    {
        // Slots at or above MaxBand belong to the second line and use its master gain.
        double tmpB = EQDataProperty.masterGainII;
        if (eindex < EQDataProperty.MaxBand)
        {
            tmpB = EQDataProperty.masterGainI;
        }

        return logValue_ToFFTScreenY(EQDataProperty.GainTemp[eindex] + tmpB);
    }

    public double freqToFFTScreenPosX(double freq)
    {
        return logPosXToFFTScreenPos(freqToLogPosX(freq));
    }

    /// <summary>
    /// Inverse of freqToFFTScreenPosX, used to turn a drag X back into a frequency.
    /// </summary>
    public double fftScreenPosXToFreq(double x)
    {
        return logPosX_ToFreq(fftScreenPosX_ToLogPosX(x));
    }

    public static double logPosX_ToFreq(double screen)
    {
        return Math.Pow(10, ((screen / 1024d) * (Math.Log10(24000))));
    }

    public double fftScreenPosX_ToLogPosX(double x)
    {
        return ((x * tmpDiffX) / EQDataProperty.frmWX) + 233;
    }

    /// <summary>
    /// Inverse of logValue_ToFFTScreenY: y = frmHY gives -36 and y = 0 gives +36.
    /// </summary>
    public double fftScreenY_ToLogValueY(double y)
    {
        return (((EQDataProperty.frmHY - y) * tmpDiffY) / EQDataProperty.frmHY) + (tmpDiffY / 2 * -1);
    }

    public int limitQvalue(int newvalue)
    {
        return Math.Max(0, Math.Min(EQDataProperty.MaxQvalue, newvalue));
    }

    /// <summary>
    /// Binary search that assumes an ascending list. It returns the index of an exact match, or
    /// otherwise the start index where the range closed. For 1, 2, 4, 8 and a search for 3 it
    /// returns 2; with length 0 it returns 0.
    /// </summary>
    public int searchArray(double[] buf, int length, double mvalue)
    {
        int mid;
        int st = 0;
        int ed = length - 1;
        while (st < ed)
        {
            mid = (st + ed) / 2;
            if (buf[mid] < mvalue)
            {
                st = mid + 1;
            }
            else if (buf[mid] > mvalue)
            {
                ed = mid - 1;
            }
            else
            {
                return mid;
            }
        }

        return st;
    }
}
