/*
 * Draws a vertical slider as a gray box with a red track line and a white round knob, and turns
 * taps and pointer drags into a new Value. Draw stores the view size in fields that the tap and
 * move handlers read later, so their position math uses the size from the last render. A pointer
 * press arms dragging, a release or leaving the view disarms it, and moves in between update
 * Value. Each update raises onValueChange with KnobID and the value as an int.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using DSPcore.lib;

namespace QuanoTix.Knob
{
	public class KnobSlider : GraphicsView, IDrawable
	{
		/// <summary>
		/// Two-way bindable, so drags flow back to the bound source; the callback routes bound
		/// changes through the Value setter so they also trigger a redraw.
		/// </summary>
		public static readonly BindableProperty ValueProperty = BindableProperty.Create
		(
				propertyName: "Value",
				returnType: typeof(float),
				declaringType: typeof(KnobSlider),
				defaultValue: (float)0,
				defaultBindingMode: BindingMode.TwoWay,
				propertyChanged: (bindable, oldVal, newVal) =>
				{
					((KnobSlider)bindable).Value = (float)newVal;
				}
		);

		public static readonly BindableProperty MaxValueProperty = BindableProperty.Create
		(
				propertyName: "MaxValue",
				returnType: typeof(float),
				declaringType: typeof(KnobSlider),
				defaultValue: (float)100,
				defaultBindingMode:BindingMode.OneWay,
				propertyChanged: (bindable, oldVal, newVal) =>
				{
					((KnobSlider)bindable).MaxValue = (float)newVal;
				}
		);

		public static readonly BindableProperty KnobIDProperty = BindableProperty.Create
		(
				propertyName: "KnobID",
				returnType: typeof(int),
				declaringType: typeof(KnobSlider),
				defaultValue: 0,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldVal, newVal) =>
				{
					((KnobSlider)bindable).KnobID = (int)newVal;
				}
		);


		/// <summary>
		/// Size and horizontal centre from the last Draw; the gesture handlers depend on frmHY
		/// being set by a prior render.
		/// </summary>
		float frmWX;
		float frmHY;
		float frmCX;
		/// <summary>
		/// Value as of the last completed Draw, used by the setter to tell whether the knob is
		/// already drawn at a value.
		/// </summary>
		float RenderValue;
		public float Value
		{
			get { return (float)GetValue(ValueProperty); }
			set
			{
				// Skips the redraw only when the value is both stored and already rendered.
				if (RenderValue == value && Value == value) { return; }
				SetValue(ValueProperty, value);
				Invalidate();
			}
		}
		public float MaxValue
		{
			get { return (float)GetValue(MaxValueProperty); }
			set
			{
				SetValue(MaxValueProperty, value);
				Invalidate();
			}
		}
		public int KnobID
		{
			get { return (int)GetValue(KnobIDProperty); }
			set { SetValue(KnobIDProperty, value); }
		}



		/// <summary>
		/// True between a press and a release or exit; only then do pointer moves change Value.
		/// </summary>
		bool isPress;
		Point pointPress;

		PointerGestureRecognizer Pgesture = new PointerGestureRecognizer();
		PanGestureRecognizer PanGesture = new PanGestureRecognizer();
		TapGestureRecognizer TapGesture = new TapGestureRecognizer();
		public event EventHandler CanExecuteChanged;
		/// <summary>
		/// Margin in pixels at the top and bottom of the track; the track runs from gap to height
		/// minus gap.
		/// </summary>
		float gap=10;
		public KnobSlider()
		{
			Drawable = this;
		
			Pgesture.PointerPressed += KnobSlider_PointerPressed;
			Pgesture.PointerMoved += KnobSlider_PointerMoved;
			Pgesture.PointerReleased += KnobSlider_PointerReleased;
			// Leaving the view counts as a release, so a drag stops once the pointer exits.
			Pgesture.PointerExited += KnobSlider_PointerReleased;
			this.GestureRecognizers.Add(Pgesture);

			PanGesture.PanUpdated += PanGesture_PanUpdated;
			this.GestureRecognizers.Add(PanGesture);
			this.StartInteraction +=KnobSlider_StartInteraction;
			this.EndInteraction += KnobSlider_EndInteraction;
			this.DragInteraction+= KnobSlider_DragInteraction;
			TapGesture.Tapped += TapGesture_Tapped;
			this.GestureRecognizers.Add(TapGesture);
		}

		private void KnobSlider_DragInteraction(object sender, TouchEventArgs e)
		{
		
		}

		private void KnobSlider_EndInteraction(object sender, TouchEventArgs e)
		{
		
		}

		private void KnobSlider_StartInteraction(object sender, TouchEventArgs e)
		{
		
		}

		public void Draw(ICanvas canvas, RectF dirtyRect)
		{
			frmWX = dirtyRect.Width;
			frmHY = dirtyRect.Height;
			// A zero height means nothing to draw, so the frame fields keep their old width.
			if (frmHY == 0) { return; }
			frmCX = frmWX / 2;
			float newY2 = frmHY - gap;

			canvas.FillColor = Colors.Gray;
			canvas.FillRectangle(0, 0, frmWX, frmHY);





            canvas.StrokeSize =5;
			canvas.StrokeColor = Colors.Red;
			canvas.DrawLine(frmCX, gap, frmCX, newY2);
			float renderY;
			// Passes Value over 0..MaxValue together with the track span gap..newY2 to
			// TConvert.Remap.
			renderY = TConvert.Remap(Value, 0, MaxValue, gap, newY2);
			float knobSize = 18;
			float halfknobSize = knobSize / 2;

			canvas.FillColor = Colors.White; 
			// The knob's Y is measured up from the bottom track end, so larger values sit higher.
			canvas.FillEllipse(frmCX-halfknobSize, newY2-renderY, knobSize, knobSize);
			// Records what was drawn so a later set of the same value can skip invalidation.
			RenderValue = Value;

		}

		/// <summary>
		/// Handler type for onValueChange and onIndexChange, receiving the KnobID and an integer
		/// value.
		/// </summary>
		public delegate void sldValueChange(int ID, int value);
		public event sldValueChange onValueChange;
		public event sldValueChange onIndexChange;
		private void TapGesture_Tapped(object sender, TappedEventArgs e)
		{
			if (sender == null) { return; }		
			Point? ppress = e.GetPosition(sender as View);
			float newY2 = (frmHY - gap);
			// Taps above the track clamp to MaxValue and taps below it clamp to 0; at height 110,
			// newY2 is 100, so y=5 gives MaxValue and y=105 gives 0.
			if (ppress.Value.Y < gap) { Value = MaxValue;
				if (onValueChange != null) { onValueChange.Invoke(KnobID, (int)MaxValue); }
			}
			else if (ppress.Value.Y > newY2) { Value = 0; 
				if (onValueChange != null) { onValueChange.Invoke(KnobID, 0); }
			}	
			else	
			{ 
				// Track ends are passed in reverse order (MaxValue, 0) so the top maps to the high
				// end, and the result is cut to an int.
				int outvalue = (int)TConvert.Remap(ppress.Value.Y, gap,newY2, MaxValue, 0);
				Value = outvalue;
				if (onValueChange != null) { onValueChange.Invoke(KnobID, outvalue); }
			}
		}
		private void KnobSlider_PointerReleased(object sender, PointerEventArgs e)
		{
			isPress = false;
		}

		private void KnobSlider_PointerMoved(object sender, PointerEventArgs e)
		{
			if (sender == null) { return; }
			// Moves without a prior press, such as hovering, are ignored.
			if (!isPress) { return; }
			Point? ppress =  e.GetPosition(sender as View);

			if (ppress == null) { return; }
			pointPress = ppress.Value;
			float newY2 = (frmHY - gap);
			if (pointPress.Y < gap) {
				Value = MaxValue;
				if (onValueChange != null) { onValueChange.Invoke(KnobID, (int)MaxValue); }
			}
			else if (pointPress.Y > newY2)
			{
				Value = 0;
				if (onValueChange != null) { onValueChange.Invoke(KnobID, 0); }
			}
			else	
			{ int outvalue = (int)TConvert.Remap(pointPress.Y, gap,newY2, MaxValue, 0);
				Value = outvalue;
				if (onValueChange != null) { onValueChange.Invoke(KnobID, outvalue); }
			}
		}

		/// <summary>
		/// Only arms dragging; Value is not changed until the pointer moves.
		/// </summary>
		private void KnobSlider_PointerPressed(object sender, PointerEventArgs e)
		{
			if (sender == null) { return; }
			Point? ppress = e.GetPosition(sender as View);
			if(ppress!=null)
			{ pointPress = ppress.Value; }
			
			isPress = true;
		}

		public ICommand DragComp { get; set; }
		private void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
		{
		
		}
	}
}
