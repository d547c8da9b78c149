using System;
using SrtParser;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SubtitlePackageTests
{
    private const string Srt = "1\n00:00:01,000 --> 00:00:02,500\nHello\n\n2\n00:00:04,000 --> 00:00:05,000\nWorld\n\n";

    [Fact]
    public void ParseFindsTheCaptionOfATimeAndStringifyGivesTheTextBack()
    {
        var package = SubtitlePackage.Parse(Srt);

        Assert.Equal("Hello", package.FindSubtitle(TimeSpan.FromSeconds(1.5)).Text);
        Assert.Equal("World", package.FindSubtitle(TimeSpan.FromSeconds(4)).Text);
        Assert.Null(package.FindSubtitle(TimeSpan.FromSeconds(0.5)));
        Assert.Null(package.FindSubtitle(TimeSpan.FromSeconds(3)));
        Assert.Null(package.FindSubtitle(TimeSpan.FromSeconds(5)));
        Assert.Equal(Srt, SubtitlePackage.Stringify(package));
    }
}
