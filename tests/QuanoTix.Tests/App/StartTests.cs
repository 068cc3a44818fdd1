/*
 * Checks startup and navigation: MainPage lists the device card, disposing AppFixture sets
 * kStruct.ClosedStart, and the card opens DevicePage. The tests also check that DevicePage's
 * SETTING, Routing and BACK buttons lead to their pages. Tapping a channel selects only that
 * block, colours it, names it in the head amp and shows the PEQ module.
 */
using DSPcore.lib;
using Microsoft.Maui.Controls;

namespace QuanoTix.Tests.App;

[Collection("Core")]
public class StartTests
{
    [Fact]
    public void MainPageListsTheDevice()
    {
        using var app = new AppFixture();
        // ClosedStart stays false while the app is running; the next test shows Dispose setting
        // it.
        Assert.False(kStruct.ClosedStart);
        string shown = AppFixture.Do("show");
        foreach (string s in new[] { "QX-4", "QX-4 Demo", "127.0.0.1", "02:51:58:00:04:01", "Online", "SW ", "DB " })
            Assert.Contains(s, shown);
    }

    [Fact]
    public void ClosingTheAppClosesTheCore()
    {
        new AppFixture().Dispose();
        Assert.True(kStruct.ClosedStart);
    }

    [Fact]
    public void TappingTheCardOpensDevicePage()
    {
        using var app = new AppFixture();
        app.OpenDevice();
        string shown = AppFixture.Do("show");
        foreach (string s in new[] { "QX-4 Demo", "IN4", "P2", "OUT4" })
            Assert.Contains(s, shown);
    }

    [Fact]
    public void DevicePageBackSettingAndRoutingNavigate()
    {
        using var app = new AppFixture();
        app.OpenDevice();
        foreach (var (button, page) in new[] { ("SETTING", typeof(Pages.DeviceSetting)), ("Routing", typeof(Pages.DeviceRouting)), ("BACK", typeof(MainPage)) })
        {
            AppFixture.Do("tap text=" + button);
            AppFixture.Until(() => page.IsInstanceOfType(AppFixture.Page), button);
            // BACK leaves DevicePage, so there is no page to return from and the loop ends.
            if (page == typeof(MainPage)) break;
            // Returns from SETTING or Routing so the next button is tapped on DevicePage.
            AppFixture.Do("back");
            AppFixture.Until(() => AppFixture.Page is Pages.DevicePage, "DevicePage again");
        }
    }

    [Fact]
    public void TappingAChannelSelectsItAndShowsItsHeadAmpAndFirstModule()
    {
        using var app = new AppFixture();
        Application.Current.Resources.TryGetValue("CL5ButtonOrange", out var selected);
        foreach (var (label, name) in new[] { ("IN2", "In 2"), ("P1", "Port 1"), ("OUT1", "Out 1") })
        {
            app.SelectChannel(label);
            AppFixture.Idle();
            var block = AppFixture.Find("text=" + label);
            AppFixture.Until(() => block.BindingContext is Models.DSPchannelBlock { isSelect: true }, label + " selected");
            // The colour is compared with the CL5ButtonOrange resource, read from the block's
            // grandparent.
            Assert.Equal(selected, ((VisualElement)block.Parent.Parent).BackgroundColor);
            // Only the tapped block is selected. The other blocks named here must all be
            // unselected.
            Assert.All(new[] { "IN1", "IN2", "P1", "OUT1" }.Where(l => l != label),
                l => Assert.False(((Models.DSPchannelBlock)AppFixture.Find("text=" + l).BindingContext).isSelect));
            Assert.Equal(name, ((DSPcore.lib.ViewModels.HA_DATA)AppFixture.Find("modHA").BindingContext).CHname);
            Assert.True(AppFixture.Find("type=PEQ") is View { IsVisible: true }, "the first module");
        }
    }
}
