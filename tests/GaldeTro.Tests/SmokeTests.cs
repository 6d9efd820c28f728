using Avalonia.Headless.XUnit;
using GaldeTro.Services;

namespace GaldeTro.Tests;

public class SmokeTests
{
    [AvaloniaFact]
    public void Version_IsTheBuildVersion() => Assert.Equal("1.0.0", AppVersionInfo.InformationalVersion);
}
