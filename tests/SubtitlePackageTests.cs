/*
 * Checks that SubtitlePackage.Parse turns SRT text into captions found by time, that Stringify
 * writes them back, and that a malformed block makes Parse return null.
 */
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
        // These times lie before the first caption, in the gap and at the second's end, so ends
        // are exclusive while starts match.
        Assert.Null(package.FindSubtitle(TimeSpan.FromSeconds(0.5)));
        Assert.Null(package.FindSubtitle(TimeSpan.FromSeconds(3)));
        Assert.Null(package.FindSubtitle(TimeSpan.FromSeconds(5)));
        Assert.Equal(Srt, SubtitlePackage.Stringify(package));
    }

    [Fact]
    public void ParseJoinsTextLinesDropsCarriageReturnsAndRefusesAMalformedBlock()
    {
        var package = SubtitlePackage.Parse("1\r\n01:02:03,004 --> 01:02:04,5\r\nOne\r\nTwo\r\n\r\n");

        Assert.Equal("One\nTwo", package.FindSubtitle(new TimeSpan(0, 1, 2, 3, 4)).Text);
        // ",5" comes back as ",500", and CRLF line ends come back as LF.
        Assert.Equal("1\n01:02:03,004 --> 01:02:04,500\nOne\nTwo\n\n", SubtitlePackage.Stringify(package));
        // One bad block nulls the whole result, despite two valid ones before it.
        Assert.Null(SubtitlePackage.Parse(Srt + "3\n00:00:06,000 00:00:07,000\nNo arrow\n"));
        Assert.Null(SubtitlePackage.Parse("x\n00:00:01,000 --> 00:00:02,000\nNo number\n"));
    }
}
