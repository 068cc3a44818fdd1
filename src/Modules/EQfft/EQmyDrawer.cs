/*
 * Draws the per-band handles on the EQ graph from the shared static EQDataProperty. EQmainBlock
 * draws a numbered circle at each band's position, or a labelled circle for the high- and low-pass
 * filter slots, and fills it when the band is the selected one. EQblockQ draws two squares joined
 * by a line whose spread grows with the band's Q index, for the selected ordinary band only. Both
 * skip bands whose curve is marked flat and anything below the frame. Both also write the canvas
 * size into shared state before reading positions.
 */
using Microsoft.Maui.Graphics;

namespace QuanoTix.Modules.EQfft;

public class EQblockQ : EQdrawer, IDrawable
{
    // draw set index
    public int eindex = -1;

    public EQblockQ(int idx)
    {
        eindex = idx;
    }

    /// <summary>
    /// Drawable handler
    /// </summary>
    /// <param name="canvas"></param>
    /// <param name="dirtyRect"></param>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        EQdrawer.EQDataProperty.frmWX = dirtyRect.Width;
        EQdrawer.EQDataProperty.frmHY = dirtyRect.Height;

        // Only draw when select Block
        if (eindex < 0 || eindex >= EQdrawer.EQDataProperty.BandNumber ||
            EQdrawer.EQDataProperty.activeSelectBlockIndex != eindex)
        {
            // Nothing is drawn for a negative or out-of-range index, or for any band other than
            // the selected one.
            return;
        }
        // single Line index
        int getidx = EQdrawer.EQDataProperty.chindex == 0 ? eindex : eindex + EQdrawer.EQDataProperty.MaxBand;
        // Remove usless
        if (EQdrawer.EQDataProperty.curveFlats[getidx] == true)
        {
            // A curve marked flat gets no Q handles.
            return;
        }
        // The handles are centred on the marker position of the active channel's slot; for the
        // second channel that slot is eindex plus MaxBand.
        var tmpx = getBlockPosX(getidx);
        var tmpy = getBlockPosY(getidx);
        // Draw Range
        double mLine;
        double mSpace;
        double mShift;
        double rectOft;
        //convert to double
        double blockD = EQdrawer.EQDataProperty.DefaultBlockDiameter;

        // Only slots below HPFband, the ordinary bands, get Q handles.
        if (eindex < EQdrawer.EQDataProperty.HPFband)    // filter order => (0~30) = 31.  (Exclude HLPF)
        {
            // Q band => long short
            // when qvalue changed, qlist.. => shift
            mShift = EQdrawer.EQDataProperty.QShiftRatio * EQdrawer.EQDataProperty.qIndexTemp[getidx];

            // Each square sits Qdistance + mShift beyond the marker's half-width on its side: tmpx
            // 100, blockD 10, Qdistance 5 and mShift 0 put the left square at x 80 to 90 and the
            // right one at 110 to 120.
            Rect rectBef = new Rect(tmpx - 1.5 * blockD - EQdrawer.EQDataProperty.Qdistance - mShift,
                tmpy - blockD / 2.0, blockD, blockD);
            
            Rect rectAft = new Rect(tmpx + blockD / 2.0 + EQdrawer.EQDataProperty.Qdistance + mShift,
                tmpy - blockD / 2.0, blockD, blockD);

            rectOft = blockD / 2.0;
            // The joining line runs from the left square's centre to the right square's centre;
            // with the same numbers, from 85 to 115.
            mLine = (tmpx - blockD / 2.0) - EQdrawer.EQDataProperty.Qdistance - rectOft - mShift;
            mSpace = (tmpx + blockD / 2.0 + EQdrawer.EQDataProperty.Qdistance + rectOft + mShift);

            // plot range limit
            if (tmpy <= EQdrawer.EQDataProperty.frmHY)
            {
                // The red line is drawn first and the white outlines after it, so the squares sit
                // over the line ends.
                canvas.StrokeColor = Colors.Red;
                canvas.StrokeSize = 2;
                canvas.DrawLine(new Point(mLine, tmpy), new Point(mSpace, tmpy));

                canvas.StrokeColor = Colors.White;
                canvas.StrokeSize = 1;
                canvas.DrawRectangle(rectBef);  // strok is adjust graident
                canvas.DrawRectangle(rectAft);
            }
        }
    }
}
public class EQmainBlock : EQdrawer, IDrawable
{
    public int eindex;

    public EQmainBlock(int idx)
    {
        eindex = idx;
    }

    /// <summary>
    /// draw handle
    /// </summary>
    /// <param name="canvas"></param>
    /// <param name="dirtyRect"></param>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        EQdrawer.EQDataProperty.frmWX = dirtyRect.Width;
        EQdrawer.EQDataProperty.frmHY = dirtyRect.Height;

        // get active data object index (band or hb or lb)
        int getidx = EQdrawer.EQDataProperty.chindex == 0 ? eindex : eindex + EQdrawer.EQDataProperty.BandNumber;
        // Slots past the band count are drawn only when filters are supported and the slot is
        // HPFband or LPFband. Here the second channel's slot is eindex plus BandNumber.
        if (eindex >= EQdrawer.EQDataProperty.BandNumber)
        {
            // check has HLPF => isHLPF
            if (!EQdrawer.EQDataProperty.isHasHLPF)
                return;
            // escape others
            if (eindex != EQdrawer.EQDataProperty.HPFband && eindex != EQdrawer.EQDataProperty.LPFband)
                return;
        }
        // Remove usless
        if (EQdrawer.EQDataProperty.curveFlats[getidx] == true)
        {
            return;
        }
        // sort x,y pos
        var tmpx = (float)getBlockPosX(getidx);
        var tmpy = (float)getBlockPosY(getidx);

        // Labels count from 1, so index 0 shows "1".
        string idxName = (eindex + 1).ToString();   // visual start form "1"
        double ofsx = 3;

        // Draw range
        double R = 20;  // set const

        // A 20-unit circle centred on the marker: a marker at (100, 50) gives a box starting at
        // (90, 40).
        double minR = tmpx - R / 2;
        double minC = tmpy - R / 2;
        var circleRange = new Rect(minR, minC, R, R);
        var bckColor = Colors.White;

        bool isType = false;// HLPF has name
        float drawX = 0, drawY = 0;

        // Highpass
        if (eindex == EQdrawer.EQDataProperty.HPFband)
        {
            // Filter markers are always outlined, never filled, and their label sits 10 to the
            // left of and 30 above the centre.
            idxName = "HPF";
            drawX = tmpx - 10.0f;
            drawY = tmpy - 30;
            // range control
            if (tmpy <= EQdrawer.EQDataProperty.frmHY)
            {
                canvas.StrokeColor = bckColor;
                canvas.StrokeSize = 1;
                canvas.DrawEllipse(circleRange);
            }

            isType = true;
        }
        // LowPass
        else if (eindex == EQdrawer.EQDataProperty.LPFband)
        {
            idxName = "LPF";
            drawX = tmpx - 10.0f;
            drawY = tmpy - 30;
            if (tmpy <= EQdrawer.EQDataProperty.frmHY)
            {
                canvas.StrokeColor = bckColor;
                canvas.StrokeSize = 1;
                canvas.DrawEllipse(circleRange);
            }
            isType = true;
        }
        // other type
        else 
        {
            // fix index digit
            if (eindex > 8)
            {
                // Two-digit labels, from "10" up (index 9 and above), shift 7 left instead of 3 to
                // stay centred.
                ofsx = 7.0;
            }
            drawX = (float)(tmpx - ofsx);
            drawY = tmpy - 7.0f;
            if (tmpy <= EQdrawer.EQDataProperty.frmHY)
            {
                // The selected band is drawn as a filled white disc; every other band is a white
                // ring.
                if (EQdrawer.EQDataProperty.activeSelectBlockIndex == eindex)
                {
                    canvas.FillColor = bckColor;
                    canvas.FillEllipse(circleRange);
                }
                else
                {
                    canvas.StrokeColor = bckColor; // border need input this arg(strok)
                    canvas.StrokeSize = 2;
                    canvas.DrawEllipse(circleRange);
                }
            }
        }
        // none visable range cut
        if (tmpy > EQdrawer.EQDataProperty.frmHY)
        {
            // Markers below the frame get no label either; the circle step above has already
            // skipped them.
            return;
        }
        // Draw Index Number
        if (EQdrawer.EQDataProperty.activeSelectBlockIndex == eindex && !isType) // option show
        {
            // Black text on the selected band's white fill, and white text everywhere else,
            // including filter labels.
            canvas.FontColor = Colors.Black;
        }
        else
        {
            canvas.FontColor = Colors.White;
        }
        // The label is laid out in a 40 by 40 box from its top-left corner and clipped to that
        // box.
        canvas.DrawString(idxName, drawX, drawY, 40, 40,
          HorizontalAlignment.Left, VerticalAlignment.Top, TextFlow.ClipBounds, 0.0F);
    }
}
