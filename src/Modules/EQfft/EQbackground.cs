/*
 * Draws the equalizer's background grid. Draw records the canvas size in the shared
 * EQDataProperty, then paints horizontal gain lines with labels and vertical frequency lines with
 * labels. Gain rows go through the inherited FlogValue_ToFFTScreenY. Frequency columns go through
 * freqToLogPosX and EQDataProperty.FlogPosXToFFTScreenPos. Draw must therefore set the size before
 * any of those conversions run.
 */
using DSPcore.lib;
using Microsoft.Maui.Graphics;
using IDrawable = Microsoft.Maui.Graphics.IDrawable;

namespace QuanoTix.Modules.EQfft;

public class EQbackground : EQdrawer, IDrawable
{
    private Color GridBrush = Colors.Gray;

    public EQtableStyle TableStyle = EQtableStyle.normal;
    public bool isDrawGainLabel = true;

    /// <summary>
    /// Picks the grid frequency list for TableStyle; any style other than mini, normal or medium
    /// falls to the full table.
    /// </summary>
    private double[] GridFreqTable
    {
        get
        {
            if (TableStyle == EQtableStyle.mini)
            {
                return EQconstaint.GridFreqTableMINI;
            }
            else if (TableStyle == EQtableStyle.normal)
            {
                return EQconstaint.GridFreqTableNormal;
            }
            else if (TableStyle == EQtableStyle.medium)
            {
                return EQconstaint.GridFreqTableMedium;
            }
            else
            {
                return EQconstaint.GridFreqTableFull;
            }
        }
    }


    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Storing the canvas size in the static EQDataProperty makes every EQdrawer and every hit
        // test use this frame's width and height.
        EQDataProperty.frmWX = dirtyRect.Width;
        EQDataProperty.frmHY = dirtyRect.Height;
        DrawGrid(canvas);
    }

    /// <summary>
    /// 顯示格線
    /// </summary>
    /// <param name="cvs"></param>
    private void DrawGrid(ICanvas cvs)
    {
        float tmpoffset = 12;
        cvs.StrokeColor = GridBrush;
        cvs.StrokeSize = 1;
        float tmpPY;
        // -36 + 12 * 3 is the 0 gain row, which is drawn full width starting from x = 0.
        float tmpZeroPY = FlogValue_ToFFTScreenY(-36 + tmpoffset * 3);

        cvs.DrawLine(new Point(0, tmpZeroPY), new Point(EQDataProperty.frmWX, tmpZeroPY));

        // Rows sit at -36 + 12 * (k + 1), giving -24, -12, 0, 12 and 24. At k = 2 no line is drawn
        // because the 0 row is already there, but that row still gets its label.
        for (int k = 0; k < 5; k++)
        {
            tmpPY = FlogValue_ToFFTScreenY(-36 + tmpoffset * (k + 1));
            if (k != 2)
            {
                cvs.StrokeColor = GridBrush;
                cvs.StrokeSize = 1;
                cvs.DrawLine(new Point(10, tmpPY), new Point(EQDataProperty.frmWX, tmpPY));
            }

            if (isDrawGainLabel)
            {
                cvs.FontColor = Colors.White;
                cvs.DrawString(EQconstaint.strGridGainTable[k], 3, tmpPY - 10, 40, 40, HorizontalAlignment.Left, VerticalAlignment.Top);
            }
        }

        for (int k = 0; k < GridFreqTable.Length; k++)
        {
            // Each grid frequency goes through the same log mapping as the band points, so grid
            // lines and band markers line up.
            float logpx = (float)freqToLogPosX(GridFreqTable[k]);
            float px = EQDataProperty.FlogPosXToFFTScreenPos(logpx);
            cvs.StrokeColor = GridBrush;
            cvs.StrokeSize = 1;
            cvs.DrawLine(new Point(px, 0), new Point(px, EQDataProperty.frmHY));

            cvs.FontColor = Colors.White;
            cvs.DrawString(EQconstaint.strGridFreqTableNormal[k], px - 10, EQDataProperty.frmHY - 15, 40, 40, HorizontalAlignment.Left, VerticalAlignment.Top);
        }
    }
}
