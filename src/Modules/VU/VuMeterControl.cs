/*
 * Draws horizontal level meters for .NET MAUI. VuMeterControl exposes two float bindable
 * properties. Their change callbacks pass each new value to HighPerfVuDrawable, which turns it
 * into a segment count and reports whether that count changed, and only then is the view
 * invalidated so Draw runs. Draw rebuilds the segment rectangles only when the size changes, fills
 * every segment in its precomputed colour (dimmed when unlit) and outlines limiter segments from
 * the top end. VUbar is a separate drawable that fills a green bar, proportional to an integer
 * level out of 100, over a black background.
 */
using Microsoft.Maui.Graphics;

namespace QuanoTix.Modules.VU;

public class VUbar : BindableObject, IDrawable
{

    public BindableProperty LevelProperty = BindableProperty.Create(
        propertyName: "VUlevel",
        returnType  : typeof(int),
        declaringType: typeof(VUbar),
        defaultValue: null,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: (bindable, oldValue, newValue) => ((VUbar)bindable).VUlevel = (int)newValue);

    public VUbar()
    { }

    public int VUlevel
    {
        get => (int)GetValue(LevelProperty);

        set => SetValue(LevelProperty, value);
    }

    public void Draw( ICanvas canvas, RectF dirtyRect )
    {
        // Background rectangle
        canvas.FillColor = Colors.Black;
        canvas.FillRectangle(dirtyRect);

        // Long diagonal line
        canvas.StrokeColor = Colors.Red;
        canvas.StrokeSize = 1;
        canvas.DrawLine(new Point(0,0), new Point(dirtyRect.Width, dirtyRect.Height));

        canvas.FillColor = Colors.Green;
        // The bar starts at the left edge and its width is VUlevel percent of the rect, so a width
        // of 200 and a level of 50 give a bar 100 wide.
        canvas.FillRectangle(new RectF(dirtyRect.Left, dirtyRect.Top, dirtyRect.Width * VUlevel / 100, dirtyRect.Height));
    }

    private void DrawHorizBar( ICanvas canvas, RectF dirtyRect )
    {    
    }
}

public class HighPerfVuDrawable : IDrawable
{
    /// <summary>
    /// Pre-allocated bar rectangles. Recomputed only when the view size changes.
    /// </summary>
    private RectF[] _segments = [];

    /// <summary>
    /// Total number of segments.
    /// </summary>
    private const int SegmentCount = 18;

    /// <summary>
    /// Current number of ‘active’ segments, i.e., lit if across level.
    /// </summary>
    private int _levelSegments = 0;

    /// <summary>
    /// Current number of limiter segments, outlined from the top.
    /// </summary>
    private int _limiterSegments = 0;

    /// <summary>
    /// Last known view size, to detect layout changes.
    /// </summary>
    private Size _lastSize = Size.Zero;    

    /// <summary>
    /// Pre-computed colours per segment (0 = lowest).
    /// </summary>
    private static readonly Color[] _segmentColors;

    /// <summary>
    /// With 18 segments, p = i/18 exceeds 0.85 only for i = 16 and 17 (red) and exceeds 0.65 for i
    /// = 12 to 15 (yellow), so indices 0 to 11 are lime green.
    /// </summary>
    static HighPerfVuDrawable()
    {
        _segmentColors = new Color[SegmentCount];

        for ( var i = 0; i < SegmentCount; i++ )
        {
            var p = i / (float)SegmentCount;
                   
            if( p > 0.85f )
            {
                _segmentColors[i] = Colors.Red;
            }

            else if( p > 0.65f )
            {
                _segmentColors[i] = Colors.Yellow;
            }

            else
            {
                _segmentColors[i] = Colors.LimeGreen;
            }
        }
    }

    public bool UpdateLevel( float rawLevel )
    {
        // Convert dB to segment count
        var newLevelSegments = (int)Math.Ceiling(Math.Clamp(rawLevel, 0, 96) / 96 * SegmentCount);

        // Returning false lets the caller skip a redraw when the value moves within a single
        // segment.
        if( newLevelSegments != _levelSegments )
        {
            _levelSegments = newLevelSegments; 
            return true;    // Changed
        }

        return false;
    }

    /// <summary>
    /// Uses the same 0..96 to 0..18 mapping as UpdateLevel, but for the limiter outline count.
    /// </summary>
    public bool UpdateLimiter( float rawLimiter )
    {
        // Convert dB to segment count
        var newLimiterSegments = (int)Math.Ceiling(Math.Clamp(rawLimiter, 0, 96) / 96 * SegmentCount);

        if (newLimiterSegments != _limiterSegments )
        {
            _limiterSegments = newLimiterSegments; 
            return true;    // Changed
        }

        return false;
    }

    /// <summary>
    /// Draws the VU meter.
    /// </summary>
    public void Draw( ICanvas canvas, RectF dirtyRect )
    {
        // Recompute layout only when needed
        if( _segments.Length == 0 || _lastSize.Width != dirtyRect.Width || _lastSize.Height != dirtyRect.Height )
        {
            // The loops below index _segments, so the rectangles are built on the first draw and
            // again whenever the width or height changes; the rect's origin is not compared.
            UpdateLayout( dirtyRect );
        }

        // Draw each segment
        for( var i = 0; i < SegmentCount; i++ )
        {
            canvas.FillColor = _segmentColors[i];
            // Unlit segments are still painted at 10% alpha, so the full scale stays visible.
            canvas.Alpha = (i < _levelSegments) ? 1f : 0.1f;
            canvas.FillRectangle( _segments[i] );
        }

        if( _limiterSegments > 0 )
        {
            canvas.Antialias = false;
            // Alpha is reset because the fill loop leaves it at the last segment's value.
            canvas.Alpha = 1.0f;
            canvas.StrokeColor = Colors.Yellow;
            canvas.StrokeSize = 1;

            // Counts down from the top segment; with 3 limiter segments it outlines indices 17, 16
            // and 15.
            for( var i = SegmentCount - 1; i >= SegmentCount - _limiterSegments; --i )
            {
                var rect = _segments[i];
                // Integer coordinates plus half a pixel, with antialiasing off, put the 1-pixel
                // stroke on pixel centres so the outline stays sharp.
                canvas.DrawRectangle((int)rect.X + 0.5f, (int)rect.Y + 0.5f, (int)rect.Width, (int)rect.Height);
            }

            // Restores antialiasing for anything drawn on this canvas afterwards.
            canvas.Antialias = true;
        }
    }

    private void UpdateLayout( RectF dirtyRect )
    {
        _lastSize = new Size( dirtyRect.Width, dirtyRect.Height );

        // With a width of 200 this gives floor(196/18) = 10. The floor of 1 keeps segments visible
        // on very narrow views, but then their total width can exceed the view.
        var segW = Math.Max(1d, Math.Floor((dirtyRect.Width - 4f) / SegmentCount )); // 2px margins

        const int spacing = 1;
        var segH = (int)(dirtyRect.Height - 4);      // 4px vertical margin top+bottom
        var totalUsedWidth = segW * SegmentCount + (spacing * (SegmentCount - 1));      // Total width occupied by segments plus spacing
        // Centres the row. For a width of 200 the row uses 10*18 + 17 = 197, so offsetX is 1.5 and
        // segment i starts at floor(1.5 + 11i), running from 1 to 188.
        var offsetX = (float)(dirtyRect.Width - totalUsedWidth) / 2f;
            
        _segments = new RectF[SegmentCount];

        for( var i = 0; i < SegmentCount; i++ )
        {
            var x = (float)Math.Floor(offsetX + i * (segW + spacing));
            // Every segment sits 2 pixels below the top and spans the height minus 4.
            _segments[i] = new RectF( x, 2, (float)segW, segH );
        }
    }
}

/// <summary>
/// A high-performance, reusable VU meter control for .NET MAUI.
/// Uses GraphicsView + IDrawable for optimal rendering performance.
/// </summary>
public class VuMeterControl : GraphicsView
{
    public static readonly BindableProperty VuLevelProperty = BindableProperty.Create(
        nameof( VuLevel ),
        typeof( float ),
        typeof( VuMeterControl ),
        0f,
        propertyChanged: ( b , o , n ) =>
        {
            var ctrl = (VuMeterControl)b;

            // The drawable is updated and the view invalidated only when Drawable is a
            // HighPerfVuDrawable and the new value changes the lit segment count.
            if( ctrl.Drawable is HighPerfVuDrawable drawable && drawable.UpdateLevel( (float)n ) )
            {
                ctrl.Invalidate();
            }
        } );
    
    public static readonly BindableProperty LimiterLevelProperty = BindableProperty.Create(
            nameof( LimiterLevel ),
            typeof( float ),
            typeof( VuMeterControl ),
            0f,
            propertyChanged: ( b , o , n ) =>
            {
                var ctrl = (VuMeterControl)b;

                // Works like the VuLevel callback, but updates the limiter outline count instead.
                if( ctrl.Drawable is HighPerfVuDrawable drawable && drawable.UpdateLimiter((float)n))
                {
                    ctrl.Invalidate();
                }
            } );    
   
    /// <summary>
    /// High-performance wrapper. 
    /// </summary>
    public float VuLevel
    {
        get => (float)GetValue( VuLevelProperty );
        set => SetValue( VuLevelProperty, value );
    }

    public float LimiterLevel
    {
        get => (float)GetValue( LimiterLevelProperty );
        set => SetValue( LimiterLevelProperty, value );
    }   
}
