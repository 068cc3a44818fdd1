/*
 * Builds the item template for a channel block: each item becomes an orange-framed grid holding a
 * level meter and a name label, wrapped in a stack layout. Colours pass through a converter looked
 * up first in page resources, then in application resources. The border and the label each carry
 * the item's ID in ClassId and raise their own caller-supplied tap handler.
 */
using QuanoTix.Modules.VU;
using QuanoTix.Services;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Linq;

namespace QuanoTix.Pages;
public partial class DevicePage : ContentPage
{
	IValueConverter findConverter(string key)
	{
		// Page resources take precedence; if Application.Current is null the cast yields null.
		if (Resources.TryGetValue(key, out var res)) return (IValueConverter)res;
		return (IValueConverter)Application.Current?.Resources[key];
	}

	//Item template for one channel block: a framed level meter with the channel name on top
	DataTemplate CreateChannelBlockTemplate(EventHandler<TappedEventArgs> blockTapped, EventHandler<TappedEventArgs> labelTapped)
	{
		// The factory runs per created item, so each item gets its own controls, gesture
		// recognizers and converter lookup.
		return new DataTemplate(() =>
		{
			var blockBorder = new Border
			{
				WidthRequest = 85,
				Padding = new Thickness(0),
				Stroke = Brush.Orange,
				StrokeThickness = 2,
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(0, 7, 7, 7) }
			};
			blockBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("bckColor", converter: findConverter("strConverter")));
			// ClassId puts the item's ID on the tap sender.
			blockBorder.SetBinding(Element.ClassIdProperty, new Binding("ID"));
			var blockTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			blockTap.Tapped += blockTapped;
			blockBorder.GestureRecognizers.Add(blockTap);

			// The meter and label share one 26-high cell; End and Start keep them apart
			// vertically.
			var blockGrid = new Grid { HeightRequest = 26 };

			var vu = new VuMeterControl
			{
				VerticalOptions = LayoutOptions.End,
				HeightRequest = 12
			};
			vu.SetBinding(VuMeterControl.VuLevelProperty, new Binding("VUlevel"));
			vu.SetBinding(VuMeterControl.LimiterLevelProperty, new Binding("VUlimiter"));
			// The drawable also comes from the item, next to its level values.
			vu.SetBinding(GraphicsView.DrawableProperty, new Binding("MyDrawable"));
			blockGrid.Children.Add(vu);

			var lblName = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				FontFamily = "ArialRounded",
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Start
			};
			lblName.SetBinding(Label.TextProperty, new Binding("cIO"));
			lblName.SetBinding(Label.TextColorProperty, new Binding("txtColor", converter: findConverter("strConverter")));
			lblName.SetBinding(Element.ClassIdProperty, new Binding("ID"));
			var labelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			labelTap.Tapped += labelTapped;
			lblName.GestureRecognizers.Add(labelTap);
			blockGrid.Children.Add(lblName);

			blockBorder.Content = blockGrid;

			var blockStack = new StackLayout();
			blockStack.Children.Add(blockBorder);
			return blockStack;
		});
	}

}
