/*
 * Two drawables that plot the summed EQ magnitude and phase curves from the shared static
 * EQDataProperty of EQdrawer rather than from instance state. Each Draw first stores the canvas
 * size into that shared object, then samples the current channel's 1024-point array at a
 * width-based step. It maps each sample to the screen with LogPosXglobalFFT and
 * FlogValue_ToFFTScreenY and keeps only points inside the plot area. The points are stroked as one
 * path or as separate segments, depending on DrawPathEngine. The magnitude line is red and 3 wide;
 * the phase line is blue and 2 wide.
 */
using Microsoft.Maui.Graphics;

namespace QuanoTix.Modules.EQfft;

public class EQglobalLine : EQdrawer, IDrawable
{
    public EQglobalLine()
    {
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // get canvas size
        EQdrawer.EQDataProperty.frmWX = dirtyRect.Width;
        EQdrawer.EQDataProperty.frmHY = dirtyRect.Height;
        // init
        Point cPoint = new();
        // step to draw point
        List<Point> drew = new();
        // The offset is zero, so magnitudes are plotted as stored.
        double fftImportOffset = 0;
        // ----- FFT Line Drawing & No Line aliasing -----
        int stepValue = 1;
        int modeR = 1;
        // adaptive set fft sample HiFi Line
        stepValue = (int)(1024f / EQDataProperty.frmWX);
        if (stepValue > 1)
        {
            modeR = 0;
        }
        if (stepValue < 1)
        {
            stepValue = 1;
        }
        // The loop stops before index 1023, so the last sample is never drawn.
        for (int i = 0; i < 1024 - 1; i += stepValue)
        {
            //select fft formula
            float temp = (float)(EQDataProperty.PointArray[EQdrawer.EQDataProperty.chindex][i] + fftImportOffset);

            cPoint.X = EQDataProperty.LogPosXglobalFFT[i];
            cPoint.Y = Math.Round(FlogValue_ToFFTScreenY(temp), modeR);
            // verified in plot region
            if (isPointInRect(cPoint))
            {
                // append
                drew.Add(cPoint);
            }
        }
        // ===== New polygon line =====
        var plotPt = ArrangeDrawPoint(drew.ToArray());
        // If no points survive the filtering and arrangement, nothing is drawn.
        if (plotPt.Length < 1)
        {
            return;
        }
        // cntPoint is the last index: the path runs through every point, and the segment loop
        // draws cntPoint lines between neighbours.
        int cntPoint = plotPt.Length - 1;
        if (EQdrawer.DrawPathEngine)
        {
            var result = new PathF();
            result.MoveTo(plotPt[0]);
            for (int i = 1; i < cntPoint + 1; i++)
            {
                result.LineTo(plotPt[i]);
            }
            canvas.StrokeColor = Colors.Red;
            canvas.StrokeSize = 3;
            // Draws the path
            canvas.DrawPath(result);
        }
        else
        {
            canvas.StrokeColor = Colors.Red;
            canvas.StrokeSize = 3;
            for (int i = 0; i < cntPoint; i++)
            {
                canvas.DrawLine(plotPt[i], plotPt[i + 1]);
            }
        }
    }
}
public class EQphaseLine : EQdrawer, IDrawable
{
    public EQphaseLine()
    {
    }

    /// <summary>
    /// Same sampling and stroking as the magnitude line, but reads PhaseArray and adds no offset.
    /// </summary>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // get canvas size
        EQdrawer.EQDataProperty.frmWX = dirtyRect.Width;
        EQdrawer.EQDataProperty.frmHY = dirtyRect.Height;
        // init
        Point cPoint = new();
        // step to draw point
        List<Point> drew = new();

        // ----- FFT Line Drawing & No Line aliasing -----
        int stepValue = 1;
        int modeR = 1;
        // adaptive set fft sample HiFi Line
        stepValue = (int)(1024f / EQDataProperty.frmWX);
        if (stepValue > 1)
        {
            modeR = 0;
        }
        if (stepValue < 1)
        {
            stepValue = 1;
        }
        
        for (int i = 0; i < 1024 - 1; i += stepValue)
        {
            //select fft formula
            float temp = (float)(EQDataProperty.PhaseArray[EQdrawer.EQDataProperty.chindex][i]);

            cPoint.X = EQDataProperty.LogPosXglobalFFT[i];
            cPoint.Y = Math.Round(FlogValue_ToFFTScreenY(temp), modeR);
            // verified in plot region
            if (isPointInRect(cPoint))
            {
                drew.Add(cPoint);
            }
        }
        #region Fantastic Line
        var plotPt = ArrangeDrawPoint(drew.ToArray());
        // if no draw point, skip
        if (plotPt.Length < 1)
        {
            return;
        }
        int cntPoint = plotPt.Length - 1;
        if (DrawPathEngine)
        {
            var result = new PathF();
            result.MoveTo(plotPt[0]);
            for (int i = 1; i < cntPoint + 1; i++)
            {
                result.LineTo(plotPt[i]);
            }
            canvas.StrokeColor = Colors.Blue;
            canvas.StrokeSize = 2;
            // Draws the path
            canvas.DrawPath(result);
        }
        else
        {
            canvas.StrokeColor = Colors.Blue;
            canvas.StrokeSize = 2;
            for (int i = 0; i < cntPoint; i++)
            {
                canvas.DrawLine(plotPt[i], plotPt[i + 1]);
            }
        }
        #endregion
    }
}
