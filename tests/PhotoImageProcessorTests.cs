using System.Linq;
using UnityEngine;
using Xunit;

// ImageProcessor's rules on RGB rows, top row first; a pixel's three bytes are (n, n + 100, n + 200) for the pixel id n = 10 * row + column.
public class PhotoImageProcessorTests
{
    private static byte[][] Image(int width, int height)
    {
        return Enumerable.Range(0, height).Select(r => Row(Enumerable.Range(0, width).Select(c => 10 * r + c).ToArray())).ToArray();
    }

    private static byte[] Row(params int[] ids)
    {
        return ids.SelectMany(n => new[] { (byte)n, (byte)(n + 100), (byte)(n + 200) }).ToArray();
    }

    [Fact]
    public void RotationsTurnTheImageAQuarterEachWay()
    {
        var image = Image(3, 2);

        Assert.Equal(new[] { Row(2, 12), Row(1, 11), Row(0, 10) }, ImageProcessor.rotatePixels(image, 3, 2, DeviceOrientation.LandscapeLeft));
        Assert.Equal(new[] { Row(10, 0), Row(11, 1), Row(12, 2) }, ImageProcessor.rotatePixels(image, 3, 2, DeviceOrientation.LandscapeRight));
    }

    [Fact]
    public void ResizeTakesTheNearestPixelAndCropKeepsTheCentre()
    {
        Assert.Equal(new[] { Row(0, 2) }, ImageProcessor.resizePixels(Image(4, 2), 2, 1));
        Assert.Equal(new[] { Row(0, 0, 1, 1), Row(0, 0, 1, 1) }, ImageProcessor.resizePixels(Image(2, 1), 4, 2));
        // 1280x720 to 720x405 stays inside the source on its last row and column.
        var resized = ImageProcessor.resizePixels(Enumerable.Range(0, 720).Select(r => new byte[1280 * 3]).ToArray(), 720, 405);
        Assert.Equal(405, resized.Length);
        Assert.Equal(720 * 3, resized[404].Length);

        Assert.Equal(new[] { Row(11, 12), Row(21, 22) }, ImageProcessor.cropPixels(Image(4, 4), 2, 2));
        Assert.Equal(new[] { Row(1, 2), Row(11, 12) }, ImageProcessor.cropPixels(Image(5, 3), 2, 2));
    }
}
