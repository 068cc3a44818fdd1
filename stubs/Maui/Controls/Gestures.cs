// Stands in for MAUI (Microsoft.Maui.Controls): gesture recognizers and their event arguments; positions are relative to the view that has the recognizer.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class TappedEventArgs : EventArgs
    {
        readonly Point? position;
        public TappedEventArgs(object parameter) => Parameter = parameter;
        internal TappedEventArgs(Point position) => this.position = position;
        public object Parameter { get; }
        /// <summary>The position in the tapped view (no layout here, so the same for any relativeTo).</summary>
        public Point? GetPosition(Element relativeTo) => position;
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty NumberOfTapsRequiredProperty =
            BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler<TappedEventArgs> Tapped;
        internal void SendTapped(View sender, Point at) => Tapped?.Invoke(sender, new TappedEventArgs(at));
    }

    public class PointerEventArgs : EventArgs
    {
        readonly Point? position;
        public PointerEventArgs() { }
        internal PointerEventArgs(Point position) => this.position = position;
        /// <summary>The position in the view (no layout here, so the same for any relativeTo).</summary>
        public Point? GetPosition(Element relativeTo) => position;
    }

    public sealed class PointerGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PointerEventArgs> PointerExited;
        public event EventHandler<PointerEventArgs> PointerMoved;
        public event EventHandler<PointerEventArgs> PointerPressed;
        public event EventHandler<PointerEventArgs> PointerReleased;

        /// <summary>kind: pressed, moved, released or exited.</summary>
        internal void SendPointer(View sender, string kind, Point at)
        {
            var handler = kind switch
            {
                "pressed" => PointerPressed, "moved" => PointerMoved, "released" => PointerReleased, "exited" => PointerExited,
                _ => throw new ArgumentException($"pointer action '{kind}' is not pressed, moved or released"),
            };
            handler?.Invoke(sender, new PointerEventArgs(at));
        }
    }

    public class PanUpdatedEventArgs : EventArgs
    {
        public PanUpdatedEventArgs(GestureStatus type, int gestureId, double totalx, double totaly)
        { StatusType = type; GestureId = gestureId; TotalX = totalx; TotalY = totaly; }
        public GestureStatus StatusType { get; }
        public int GestureId { get; }
        public double TotalX { get; }
        public double TotalY { get; }
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;
        /// <summary>
        /// GestureId is always 1 in this stub, whereas MAUI gives each pan gesture its own id.
        /// </summary>
        internal void SendPan(View sender, GestureStatus status, double totalX, double totalY)
            => PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(status, 1, totalX, totalY));
    }

    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public PinchGestureUpdatedEventArgs(GestureStatus status, double scale, Point origin) { Status = status; Scale = scale; ScaleOrigin = origin; }
        public GestureStatus Status { get; }
        public double Scale { get; }
        public Point ScaleOrigin { get; }
    }

    public sealed class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
        /// <summary>
        /// ScaleOrigin is always the view's centre (0.5, 0.5) in this stub, whereas MAUI reports
        /// the point between the fingers, relative to the view.
        /// </summary>
        internal void SendPinch(View sender, GestureStatus status, double scale)
            => PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(status, scale, new Point(0.5, 0.5)));
    }
}
