// Stands in for MAUI (Microsoft.Maui core): the value types, enums and interfaces the app and its XAML use.
namespace Microsoft.Maui
{
    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
    }

    public struct CornerRadius : IEquatable<CornerRadius>
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
        { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public bool Equals(CornerRadius o) => TopLeft == o.TopLeft && TopRight == o.TopRight && BottomLeft == o.BottomLeft && BottomRight == o.BottomRight;
        public override bool Equals(object obj) => obj is CornerRadius c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly struct GridLength : IEquatable<GridLength>
    {
        public static readonly GridLength Auto = new(1, GridUnitType.Auto);
        public static readonly GridLength Star = new(1, GridUnitType.Star);
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// Any value and unit are kept here, unlike MAUI, whose constructor throws
        /// ArgumentException for a negative or NaN value.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
    }

    public enum GestureStatus { Started = 0, Running = 1, Completed = 2, Canceled = 3 }
    public enum TextAlignment { Start, Center, End, Justify }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum FlyoutBehavior { Disabled, Flyout, Locked }

    /// <summary>The soft keyboard a prompt asks for (looks only: the answer is typed text).</summary>
    public class Keyboard
    {
        public static Keyboard Numeric { get; } = new();
        public static Keyboard Text { get; } = new();
    }

    /// <summary>
    /// An empty marker in this stub, unlike MAUI's IView, which declares layout, measure and state
    /// members.
    /// </summary>
    public interface IView { }
    public interface IActivationState { }

    /// <summary>What the platform head asks of the application: its window.</summary>
    public interface IApplication
    {
        /// <summary>
        /// Only CreateWindow here; MAUI's IApplication also declares further members, such as its
        /// list of windows.
        /// </summary>
        Controls.Window CreateWindow(IActivationState activationState);
    }
}
