using QuanoTix.Models;
using QuanoTix.Modules;
using QuanoTix.Modules.VU;
using QuanoTix.Services;
using QuanoTix.Utilities;
using DSPcore.Defaults;
using DSPcore.Services;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Linq;
using QuanoTix.Views;

namespace QuanoTix.Pages;
public partial class DevicePage : ContentPage
{
	static DSPchannelBlock highlightedBlock;
	static DSPchannelBlock selectedBlockIn;
	static DSPchannelBlock selectedBlockOut;
	Color outputBorderSelectedColor = Color.FromRgb(138, 180, 248);

	LanlaTro dspCore
	{
		get
		{
			return App.KilnData.LoadedDSPcore;
		}
	}

	public DevicePage()
	{
		InitializeComponent();
	}


    void cmdOutputSelect_Tapped(object? sender, TappedEventArgs e)
	{
		var cmd = (Border)(sender);
		cmd.Stroke = Colors.Lime;
		int trov = Convert.ToInt32(cmd.ClassId);
		foreach (Border block in flexOuts.Children)
		{
			int curID = Convert.ToInt32(block.ClassId);
			if (block != cmd) deSelectInBlock(curID, Color.FromRgba("#4affffff"));
		}

		foreach (Border block in flexIns.Children)
		{
			block.Stroke = Colors.Orange;
		}
		DSPchannelBlock currentBlock;
		if ((currentBlock = (DSPchannelBlock)BindingContext) != null)
		{
			currentBlock.UpdateBindingPaths();//Updates binding paths for all channels to refresh converter with the current block
		}

		selectedBlockOut = findOutputID(trov);
		dspCore.SelectSource(selectedBlockOut);
		callUpdateRoute();
	}

	void callUpdateRoute()
	{
		if (selectedBlockOut != null && findOutputID(selectedBlockOut.ID, out highlightedBlock))
		{
			BindingContext = highlightedBlock;
		}
	}

	private void LabelOutputSelect_Tapped(object? sender, TappedEventArgs e)
	{
		Label cmd = (Label)(sender);
		int trov = Convert.ToInt32(cmd.ClassId);

		foreach (Border block in flexIns.Children)
		{
			int curID = Convert.ToInt32(block.ClassId);
			if (block != cmd.Parent) deSelectInBlock(curID, Color.FromRgba("#4affffff"));
		}

		foreach (Border block in flexOuts.Children)
		{
			block.Stroke = Colors.Orange;
		}
		DSPchannelBlock currentBlock;
		if ((currentBlock = (DSPchannelBlock)BindingContext) != null)
		{
			currentBlock.UpdateBindingPaths();
		}

		selectedBlockIn = findOutputID(trov);
		SelectOutput(selectedBlockIn,null);
		callUpdateRoute();

	}

	public void SelectOutput(DSPchannelBlock block, Border relatedControl)
	{
        if (block != null)
        {
			if (relatedControl == null)
			{
				WeakReferenceMessenger.Default.Send<NotifyVuMeters>(new NotifyVuMeters(VUconfig.GenerateMeteringDataDefinition(block.DspCoreLinks)));
			}

			if (relatedControl == null)
            {
                foreach (Border blck in flexIns.Children)
                {
                    if (Convert.ToInt32(blck.ClassId) == block.ID) { relatedControl = blck; break; }
                }
            }
            if (relatedControl == null)
            {
                foreach (Border blck in flexOuts.Children)
                {
                    if (Convert.ToInt32(blck.ClassId) == block.ID) { relatedControl = blck;  break; }
                }
            }
			if (relatedControl != null) 
				relatedControl.Stroke = outputBorderSelectedColor;
        }
    }


    protected override void OnAppearing()
	{

		LanlaTro.LinkedCoreUpdateDone += (ss) =>
		{
			if (selectedBlockOut != null)
			{
				callUpdateRoute();
			}
		};
		BindingContext = LanlaTroCreate.testBlock;

		foreach(VuMeterControlOld vu in vuMons.Children)
		{
			vu.MyDrawable.UpdateVU(App.KilnData.allChannels[Convert.ToInt32(vu.ClassId)].VUlevel, App.KilnData.allChannels[Convert.ToInt32(vu.ClassId)].VUlimiter);
		}
    }

	void deSelectInBlock(int blockID, Color clr)
	{
		foreach (Border block in flexIns.Children)
		{
			if (Convert.ToInt32(block.ClassId) == blockID) { block.Stroke = clr; break; }
		}
	}

	public DSPchannelBlock findOutputID(int id)
	{
        foreach (DSPchannelBlock blck in App.KilnData.allChannels)
        {
            if (blck.ID == id) return (DSPchannelBlock)blck;
        }
        return null;
    }

	bool findOutputID(int outputID, out DSPchannelBlock result)
	{
        foreach (DSPchannelBlock blck in App.KilnData.allCINs.Concat(App.KilnData.allMIXes))
        {
            if (blck.ID == outputID) { result = blck; return true; }
        }
        result = null;
        return false;
    }

	IValueConverter findConverter(string key)
	{
		if (Resources.TryGetValue(key, out var res)) return (IValueConverter)res;
		return (IValueConverter)Application.Current?.Resources[key];
	}

	//Item template for one channel block: a framed level meter with the channel name on top
	DataTemplate CreateChannelBlockTemplate()
	{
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
			blockBorder.SetBinding(Element.ClassIdProperty, new Binding("ID"));
			var blockTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			blockTap.Tapped += cmdOutputSelect_Tapped;
			blockBorder.GestureRecognizers.Add(blockTap);

			var blockGrid = new Grid { HeightRequest = 26 };

			var vu = new VuMeterControl
			{
				VerticalOptions = LayoutOptions.End,
				HeightRequest = 12
			};
			vu.SetBinding(VuMeterControl.VuLevelProperty, new Binding("VUlevel"));
			vu.SetBinding(VuMeterControl.LimiterLevelProperty, new Binding("VUlimiter"));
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
			labelTap.Tapped += LabelOutputSelect_Tapped;
			lblName.GestureRecognizers.Add(labelTap);
			blockGrid.Children.Add(lblName);

			blockBorder.Content = blockGrid;

			var blockStack = new StackLayout();
			blockStack.Children.Add(blockBorder);
			return blockStack;
		});
	}

}
