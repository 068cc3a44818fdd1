/*
 * Builds the page's visual tree in code: a top bar with buttons and bound name, IP and model rows,
 * input and output channel strips above the head amp, and a scrolling panel grid, with a busy
 * indicator overlaid.
 */
#pragma warning disable CS0108
namespace QuanoTix.Pages;

using QuanoTix.Models;
using QuanoTix.Modules;
using QuanoTix.Modules.VU;
using QuanoTix.ViewModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

public partial class DevicePage : ContentPage
{
    #region Layout
    private Grid grdHeadAmp;
    private QuanoTix.Modules.HeadAmp modHA;
    private Grid grdPanel;

    /// <summary>
    /// Tells the nullable analysis that these three fields are set once this method returns.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(grdHeadAmp), nameof(modHA), nameof(grdPanel))]
    private void InitializeComponent()
    {
        Title = "DevicePage";
        Resources.Add("VUdraw", new VUbar());
        Resources.Add("strConverter", new StringToResourceColor());
        Loaded += ContentPage_Loaded;
        Unloaded += (s, e) => tmrVU.Stop();

        // top bar: back button, device info, routing and setting buttons
        var grdTop = new Grid
        {
            VerticalOptions = LayoutOptions.Start,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
            },
        };
        Grid.SetRow(grdTop, 0);

        var btnRouting = new Button
        {
            Text = "Routing",
            BorderColor = Colors.LawnGreen,
            BorderWidth = 3,
            TextColor = Colors.White,
            FontFamily = "ArialRounded",
            Margin = new Thickness(0, 0, 10, 0),
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            FontSize = 18,
            WidthRequest = 80,
            Padding = new Thickness(0),
        };
        btnRouting.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("CL5EQknob"));
        btnRouting.SetBinding(VisualElement.IsVisibleProperty, new Binding("isRouting") { FallbackValue = "false" });
        btnRouting.Clicked += cmdRouting_Clicked;
        Grid.SetColumn(btnRouting, 2);
        grdTop.Children.Add(btnRouting);

        var btnSetting = new Button
        {
            Text = "SETTING",
            BorderColor = Colors.HotPink,
            BorderWidth = 3,
            HorizontalOptions = LayoutOptions.End,
            TextColor = Colors.White,
            WidthRequest = 80,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            FontFamily = "ArialRounded",
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 5, 0),
        };
        btnSetting.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("CL5ButtonGray"));
        btnSetting.Clicked += cmdSetting_Clicked;
        Grid.SetColumn(btnSetting, 3);
        grdTop.Children.Add(btnSetting);

        var btnBack = new Button
        {
            Text = "BACK",
            FontFamily = "ArialRounded",
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End,
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            BorderColor = Colors.White,
            BorderWidth = 3,
            WidthRequest = 80,
            IsVisible = DeviceInfo.Idiom != DeviceIdiom.Phone,
            Margin = new Thickness(10, 0, 0, 0),
        };
        btnBack.Clicked += cmdBack_Clicked;
        Grid.SetColumn(btnBack, 0);
        grdTop.Children.Add(btnBack);

        double labelFontSize = 14;
        if (DeviceInfo.Idiom == DeviceIdiom.Phone) labelFontSize = 12;
        else if (DeviceInfo.Idiom == DeviceIdiom.Desktop || DeviceInfo.Idiom == DeviceIdiom.Tablet) labelFontSize = 18;

        var stkInfo = new StackLayout
        {
            VerticalOptions = LayoutOptions.Start,
            Orientation = StackOrientation.Vertical,
        };
        stkInfo.Resources.Add(new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Colors.White },
                new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 0, 0) },
                new Setter { Property = Label.FontSizeProperty, Value = labelFontSize },
            },
        });
        stkInfo.Children.Add(InfoRow("Name", "dName"));
        stkInfo.Children.Add(InfoRow("IP", "dIP"));
        stkInfo.Children.Add(InfoRow("Model", "dModelName"));
        Grid.SetColumn(stkInfo, 1);
        grdTop.Children.Add(stkInfo);

        // VU meters and head amp
        var cvInput = new CollectionView
        {
            VerticalOptions = LayoutOptions.Start,
            HeightRequest = 30,
            Margin = new Thickness(5, 0, 0, 0),
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Horizontal) { HorizontalItemSpacing = 3 },
            ItemTemplate = CreateChannelBlockTemplate(cmdInputSelect_Tapped, LabelInputSelect_Tapped),
        };
        cvInput.SetBinding(ItemsView.ItemsSourceProperty, new Binding("InputCHobs"));
        cvInput.SetBinding(VisualElement.IsVisibleProperty, new Binding("isInputDSP") { FallbackValue = "false" });

        var cvOutput = new CollectionView
        {
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(5, 5, 0, 0),
            HeightRequest = 30,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Horizontal) { HorizontalItemSpacing = 3 },
            ItemTemplate = CreateChannelBlockTemplate(cmdOutputSelect_Tapped, LabelOutputSelect_Tapped),
        };
        cvOutput.SetBinding(ItemsView.ItemsSourceProperty, new Binding("OutputCHobs"));
        cvOutput.SetBinding(VisualElement.IsVisibleProperty, new Binding("isOutputDSP") { FallbackValue = "false" });

        var vstMeters = new VerticalStackLayout { cvInput, cvOutput };
        Grid.SetRow(vstMeters, 0);

        modHA = new QuanoTix.Modules.HeadAmp { StyleId = "modHA" };
        modHA.evnModuleChange += modHA_evnModuleChange;

        grdHeadAmp = new Grid { StyleId = "grdHeadAmp" };
        grdHeadAmp.Children.Add(modHA);
        Grid.SetRow(grdHeadAmp, 1);

        var grdMiddle = new Grid
        {
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 3, 0, 0),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
            },
        };
        grdMiddle.Children.Add(vstMeters);
        grdMiddle.Children.Add(grdHeadAmp);
        Grid.SetRow(grdMiddle, 1);

        // channel panels
        grdPanel = new Grid { StyleId = "grdPanel" };
        var grdBottom = new Grid();
        grdBottom.Children.Add(new ScrollView { Content = grdPanel });
        Grid.SetRow(grdBottom, 2);

        var grdMain = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
            },
        };
        grdMain.Children.Add(grdTop);
        grdMain.Children.Add(grdMiddle);
        grdMain.Children.Add(grdBottom);

        var busyIndicator = new ActivityIndicator
        {
            WidthRequest = 150,
            HeightRequest = 150,
        };
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("isBusy"));
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("isBusy"));

        var grdRoot = new Grid();
        grdRoot.Children.Add(grdMain);
        grdRoot.Children.Add(busyIndicator);
        Content = grdRoot;
    }

    /// <summary>
    /// Pairs a bold caption with a label bound to the given path.
    /// </summary>
    private static HorizontalStackLayout InfoRow(string caption, string path)
    {
        var value = new Label();
        value.SetBinding(Label.TextProperty, new Binding(path));
        var row = new HorizontalStackLayout();
        row.Children.Add(new Label { Text = caption, FontAttributes = FontAttributes.Bold });
        row.Children.Add(value);
        return row;
    }

    private object? FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value)) return value;
        // Falls back to application-wide resources, so null means neither dictionary holds the
        // key.
        if (Application.Current?.Resources.TryGetValue(key, out value) == true) return value;
        return null;
    }
    #endregion
}
