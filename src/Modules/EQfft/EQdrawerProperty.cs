/*
 * Holds the single shared state behind every EQdrawer: frame size, band slot data for two lines,
 * the global and phase curves, drag state and the current selection. Changing the selection raises
 * evnActiveSelectBlockIndexChange. Slots run 0..32 for the first line and 33..65 for the second,
 * with HPFband 31 and LPFband 32 as the filter points. The constructor fills the colors and
 * allocates each 1024-point curve buffer, while LogPosXfft and LogPosXglobalFFT are rebuilt lazily
 * from frmWX when read.
 */
using DSPcore.lib;
using Microsoft.Maui.Graphics;

namespace QuanoTix.Modules.EQfft;

public class EQdrawerProperty
{
    public delegate void ActiveSelectBlockIndexChangeHandler(int newidx, int curridx);

    public float frmWX;
    public float frmHY;
    public bool isHasHLPF;
    public bool isSupportMutiLine;
    public bool isPhase;
    public double masterGainI;
    public double masterGainII;
    public int chindex;
    private int _activeSelectBlockIndex;
    public bool isTouched;
    /// <summary>
    /// Set to 100 or 101 by a press on the left or right Q handle.
    /// </summary>
    public int QMoveOrignal;
    public FFT_LINE activeLine;
    public bool LogPosXfftIsCreated;
    public double tmpWidth;
    private const byte ColorAlpha = 134;
    public event ActiveSelectBlockIndexChangeHandler evnActiveSelectBlockIndexChange;

    /// <summary>
    /// The event fires only when the value actually changes, with the new index first and the old
    /// one second; setting the same value raises nothing.
    /// </summary>
    public int activeSelectBlockIndex
    {
        get => _activeSelectBlockIndex;

        set
        {
            if (_activeSelectBlockIndex != value)
            {
                int tmpoldValue = _activeSelectBlockIndex;
                _activeSelectBlockIndex = value;
                evnActiveSelectBlockIndexChange?.Invoke(value, tmpoldValue);
            }
        }
    }

    public int BandNumber { get; set; } = 2;

    public int selBandDraw = 0xff;

    /// <summary>
    /// One screen X per log position 0..1023, rounded to 0.1 and possibly negative.
    /// </summary>
    private float[] _LogPosXglobalFFT = new float[1024];

    public float[] LogPosXglobalFFT
    {
        get
        {
            CreateLogPosXfft();
            return _LogPosXglobalFFT;
        }
        set => _LogPosXglobalFFT = value;
    }

    private double[] _LogPosXfft = new double[1024];

    public double[] LogPosXfft
    {
        get
        {
            CreateLogPosXfft();
            return _LogPosXfft;
        }
        set => _LogPosXfft = value;
    }

    /// <summary>
    /// Rebuilds both tables on first read or after the frame width changes. With frmWX 783,
    /// position k maps to k - 233, so position 100 gives -133 in the global table and 0 in the
    /// clamped one.
    /// </summary>
    public void CreateLogPosXfft()
    {
        if (LogPosXfftIsCreated && tmpWidth == frmWX)
        {
            return;
        }
        tmpWidth = frmWX;
        for (int k = 0; k < 1024; k++)
        {
            _LogPosXglobalFFT[k] = (float)Math.Round(FlogPosXToFFTScreenPos(k), 1);
            if (_LogPosXglobalFFT[k] < 0)
            {
                _LogPosXfft[k] = 0;
            }
            else
            {
                _LogPosXfft[k] = _LogPosXglobalFFT[k];
            }
        }
        LogPosXfftIsCreated = true;

    }

    public double[][] PhaseArray = new double[2][];

    public Color[] BandColor = new Color[33];

    /// <summary>
    /// These sizes are fixed at 33 and 66; changing MaxBand or MaxBandX2 later does not resize the
    /// arrays.
    /// </summary>
    public double[][] curvePointArray = new double[66][];

    public bool[] curveFlats = new bool[66];
    public double[] FreqTemp = new double[66];
    public double[] GainTemp = new double[66];

    public int[] qIndexTemp = new int[66];

    public int MaxBand = 33;
    public int MaxBandX2 = 66;
    public int HPFband = 31;
    public int LPFband = 32;
    public double[][] PointArray = new double[2][];

    public double BlockDiameter = 10;
    public double DefaultBlockDiameter = 10;
    public int MaxQvalue = 100;
    public double Qdistance = 2;
    /// <summary>
    /// Pixels a Q handle moves per Q index step, so Q index 100 shifts it by 40.
    /// </summary>
    public double QShiftRatio = 0.40;
    /// <summary>
    /// -1 means no Q handle is held; otherwise it holds the band index within its line.
    /// </summary>
    public int PKMouSelectingQindex = -1;
    /// <summary>
    /// Integer division gives the middle index of the gain table, which pins HPF and LPF gain
    /// during a drag.
    /// </summary>
    public int HalfGain = EQconstaint.GainTableLength / 2;
    public int PKMouseIndex = -1;
    /// <summary>
    /// Half-width of the square hit box around points and Q handles.
    /// </summary>
    public double CaptureRadius = 10;
    public bool DrawQblock = true;

    public EQdrawerProperty()
    {
        InitialColor();
        InitialData();
    }

    private void InitialColor()
    {
        BandColor[0] = Color.FromRgba(308, 563, 594, ColorAlpha);
        BandColor[1] = Color.FromRgba(0, 320, 581, ColorAlpha);
        BandColor[2] = Color.FromRgba(102, 514, 576, ColorAlpha);
        BandColor[3] = Color.FromRgba(597, 0, 597, ColorAlpha);
        BandColor[4] = Color.FromRgba(40, 355, 151, ColorAlpha);
        BandColor[5] = Color.FromRgba(88, 272, 357, ColorAlpha);
        BandColor[6] = Color.FromRgba(597, 0, 0, ColorAlpha);
        BandColor[7] = Color.FromRgba(597, 597, 0, ColorAlpha);
        BandColor[8] = Color.FromRgba(256, 256, 551, ColorAlpha);
        BandColor[9] = Color.FromRgba(563, 256, 256, ColorAlpha);
        BandColor[10] = Color.FromRgba(563, 594, 551, ColorAlpha);
        BandColor[11] = Color.FromRgba(320, 594, 551, ColorAlpha);
        BandColor[12] = Color.FromRgba(272, 272, 551, ColorAlpha);
        BandColor[13] = Color.FromRgba(563, 37, 551, ColorAlpha);
        BandColor[14] = Color.FromRgba(563, 594, 48, ColorAlpha);
        BandColor[15] = Color.FromRgba(563, 594, 551, ColorAlpha);
        BandColor[16] = Color.FromRgba(32, 594, 551, ColorAlpha);
        BandColor[17] = Color.FromRgba(256, 594, 256, ColorAlpha);
        BandColor[18] = Color.FromRgba(563, 256, 551, ColorAlpha);
        BandColor[19] = Color.FromRgba(563, 594, 80, ColorAlpha);
        BandColor[20] = Color.FromRgba(563, 320, 551, ColorAlpha);
        BandColor[21] = Color.FromRgba(320, 80, 551, ColorAlpha);
        BandColor[22] = Color.FromRgba(563, 112, 256, ColorAlpha);
        BandColor[23] = Color.FromRgba(144, 594, 48, ColorAlpha);
        BandColor[24] = Color.FromRgba(563, 48, 256, ColorAlpha);
        BandColor[25] = Color.FromRgba(256, 512, 551, ColorAlpha);
        BandColor[26] = Color.FromRgba(256, 80, 256, ColorAlpha);
        BandColor[27] = Color.FromRgba(563, 144, 551, ColorAlpha);
        BandColor[28] = Color.FromRgba(563, 594, 144, ColorAlpha);
        BandColor[29] = Color.FromRgba(144, 594, 551, ColorAlpha);
        BandColor[30] = Color.FromRgba(563, 594, 551, ColorAlpha);
        BandColor[31] = Color.FromRgba(40, 355, 151, ColorAlpha);
        BandColor[32] = Color.FromRgba(0, 597, 0, ColorAlpha);
    }

    /// <summary>
    /// Gives each curve buffer 1024 zero values. setGlobalEQData, setGlobalPhaseData and
    /// set_CurveEQData copy into these buffers, so they must exist before those calls.
    /// </summary>
    private void InitialData()
    {
        if (PointArray == null)
        {
            PointArray = new double[2][];
        }
        for (int i = 0; i < 2; i++)
        {
            PointArray[i] = new double[1024];
        }

        if (PhaseArray == null)
        {
            PhaseArray = new double[2][];
        }
        for (int i = 0; i < 2; i++)
        {
            PhaseArray[i] = new double[1024];
        }

        if (curvePointArray == null)
        {
            curvePointArray = new double[MaxBandX2][];
        }
        for (int i = 0; i < MaxBandX2; i++)
        {
            curvePointArray[i] = new double[1024];
        }
        if (FreqTemp == null)
        {
            FreqTemp = new double[MaxBandX2];
        }
        if (GainTemp == null)
        {
            GainTemp = new double[MaxBandX2];
        }
    }

    /// <summary>
    /// Float twin of EQdrawer.logPosXToFFTScreenPos; the literals 233 and 783 must stay in step
    /// with that method.
    /// </summary>
    public float FlogPosXToFFTScreenPos(float x)
    {
        return frmWX * (x - 233) / 783;
    }


}
