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
}
