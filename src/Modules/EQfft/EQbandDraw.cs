using DSPcore.lib;
using Microsoft.Maui.Graphics;
using IDrawable = Microsoft.Maui.Graphics.IDrawable;
namespace QuanoTix.Modules.EQfft;

public class EQbandDraw : EQdrawer, IDrawable
{
    /// <summary>
    /// Stays -1 until set. Draw then only records the frame size and draws nothing.
    /// </summary>
    public int eindex = -1;

    public EQbandDraw(int idx)
    {
        eindex = idx;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        EQDataProperty.frmWX = dirtyRect.Width;
        EQDataProperty.frmHY = dirtyRect.Height;
        if (eindex < 0)
        {
            return;
        }
        // Channel 0 reads curve eindex with master gain I. Any other channel reads eindex +
        // BandNumber with master gain II.
        double[] tmppArray = new double[1024];
        double tmpB = 0;
        if (EQDataProperty.chindex == 0)
        {
            Array.Copy(EQDataProperty.curvePointArray[eindex], 0, tmppArray, 0, 1024);
            tmpB = EQDataProperty.masterGainI;
        }
        else
        {
            Array.Copy(EQDataProperty.curvePointArray[eindex + EQDataProperty.BandNumber], 0, tmppArray, 0,
                1024);
            tmpB = EQDataProperty.masterGainII;
        }
        // Sets the decimation step. Width 512 or less samples every 2nd or later point with Y
        // rounded to whole pixels, e.g. width 300 gives every 3rd point. A wider frame takes every
        // point with one decimal.
        int tmpPixelScale = (int)(1024f / EQDataProperty.frmWX); //不用繪製那麼多點，越小屏幕畫點越少
        int tmprate = 1;
        if (tmpPixelScale > 1)
        {
            tmprate = 0;
        }

        // A width above 1024 gives 0; without this clamp the loop below would never advance.
        if (tmpPixelScale < 1)
        {
            tmpPixelScale = 1;
        }
        Point[] points;
        Point point = new Point();
        List<Point> lists = new List<Point>();
        PathF tmpPath = new PathF();
        for (int k = 0; k < 1024; k += tmpPixelScale)
        {
            // Points right of the frame are dropped, and LogPosXfft already pins points left of it
            // to x = 0. Y is clamped only at the bottom.
            if (EQDataProperty.LogPosXfft[k] <= EQDataProperty.frmWX)
            {
                double tmpPoy = logValue_ToFFTScreenY(tmppArray[k] + tmpB);
                if (tmpPoy > EQDataProperty.frmHY)
                {
                    tmpPoy = EQDataProperty.frmHY;
                }
                point.X = EQDataProperty.LogPosXfft[k];
                point.Y = Math.Round(tmpPoy, tmprate);
                lists.Add(point);
            }
        }
        points = ArrangeDrawPoint(lists.ToArray());
        {
            int pointCount = points.Length;
            for (int i = 0; i < pointCount; i++)
            {
                tmpPath.LineTo(points[i]);
            }
        }

        // Closes the fill along the 0 dB line plus master gain, from the right edge back to x = 0,
        // so the band is filled between its curve and that baseline.
        double tmpMinusY = logValue_ToFFTScreenY(0 + tmpB);
        Point tmpPointRight = new Point(EQDataProperty.frmWX, tmpMinusY);
        if (tmpPointRight.Y > EQDataProperty.frmHY)
        {
            tmpPointRight.Y = EQDataProperty.frmHY;
        }

        tmpPath.LineTo(tmpPointRight);

        Point tmpPointLeft = new Point(0, tmpMinusY);
        if (tmpPointLeft.Y > EQDataProperty.frmHY)
        {
            tmpPointLeft.Y = EQDataProperty.frmHY;
        }

        tmpPath.LineTo(tmpPointLeft);
        // BandColor has 33 entries, so eindex must stay below 33.
        canvas.FillColor = EQDataProperty.BandColor[eindex];
        canvas.FillPath(tmpPath);
        
    }
}
