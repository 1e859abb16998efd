using Xunit;

public class StartTests
{
    [Fact]
    public void SplashLoadsTheDatabasesAndReachesTheTranslatedTitle()
    {
        Game.ToTitle();
        string screen = Game.Screen();
        Assert.Contains("TapToPlayText: Tap to play", screen);
        Assert.Contains("Logo: [logo_english]", screen);
        Game.NoErrors();
    }
}
