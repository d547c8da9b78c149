/*
 * Transforms raw RGB images held as jagged byte arrays, with one inner array per pixel row and
 * three bytes per pixel. Each function allocates and returns a new array and only reads its input.
 * The image's size comes from the array shapes, and resize and crop take the width from the first
 * row. Rotation swaps width and height. Resize samples the nearest source pixel using 16.16 fixed
 * point. Crop cuts a centred window.
 */
using UnityEngine;
using System;

/// <summary>
/// This class' methods are used to process image in the PhotoManager.
/// </summary>
public static class ImageProcessor
{
    /// <summary>
    /// Bytes per pixel (RGB, no alpha). Every byte offset in this class is a pixel index times this
    /// value.
    /// </summary>
    const int CHANNELS = 3;

	#region Public functions
    /// <summary>
    /// Rotation processing to rotate the image 
    /// </summary>
    public static byte[][] rotatePixels(byte[][] origArray, int origWidth, int origHeight, DeviceOrientation orientation)
    {
        // The output has origWidth rows of origHeight pixels, so its dimensions are the source's
        // swapped.
        byte[][] rotatedArray = new byte[origWidth][];
        int originalWidthInBytes = origHeight * CHANNELS;
        for (int i = 0, length = origWidth; i < length; i++)
        {
            rotatedArray[i] = new byte[originalWidthInBytes];
        }

        int originalSourceIndex;
        int originalDestinationIndex = 0;
        int originalPixelRow;
        int originalPixelColumn = origWidth - 1;
        int originalPixelNumber = origHeight;

        // LandscapeLeft: the pixel at source row i, column c lands in output row origWidth-1-c,
        // column i. With origWidth 3, source pixel (row 0, col 0) goes to output row 2, col 0.
        if (orientation == DeviceOrientation.LandscapeLeft)
        {
            originalDestinationIndex = 0;
            for (int i = 0; i < originalPixelNumber; i++)
            {
                originalSourceIndex = 0;

                // The do/while walks output rows from the last one down to 0 while the source
                // offset moves left to right through row i.
                originalPixelRow = originalPixelColumn;
                do
                {
                    rotatedArray[originalPixelRow][originalDestinationIndex] = origArray[i][originalSourceIndex];
                    rotatedArray[originalPixelRow][originalDestinationIndex + 1] = origArray[i][originalSourceIndex + 1];
                    rotatedArray[originalPixelRow][originalDestinationIndex + 2] = origArray[i][originalSourceIndex + 2];
                    originalSourceIndex += CHANNELS;
                    originalPixelRow -= 1;
                } while (originalPixelRow >= 0);
                originalDestinationIndex += CHANNELS;
            }
        }
        else if (orientation == DeviceOrientation.LandscapeRight)
        {
            // LandscapeRight: output columns are filled from the right. Source row i goes to
            // output column origHeight-1-i, and source column c goes to output row c.
            originalDestinationIndex = originalWidthInBytes - CHANNELS;
            for (int i = 0; i < originalPixelNumber; i++)
            {
                originalSourceIndex = 0;
                originalPixelRow = 0;
                do
                {
                    rotatedArray[originalPixelRow][originalDestinationIndex] = origArray[i][originalSourceIndex];
                    rotatedArray[originalPixelRow][originalDestinationIndex + 1] = origArray[i][originalSourceIndex + 1];
                    rotatedArray[originalPixelRow][originalDestinationIndex + 2] = origArray[i][originalSourceIndex + 2];
                    originalSourceIndex += CHANNELS;
                    originalPixelRow += 1;
                } while (originalPixelRow < origWidth);
                originalDestinationIndex -= CHANNELS;
            }
        }
        // For any other orientation both branches are skipped, and the swapped-size array is
        // returned still zero-filled.
        return rotatedArray;
    }

	/// <summary>
    /// Compress Pixels between variables to get to the new sizes provided
    /// </summary>
    /// <param name="pixels">Pixels to compress</param>
    /// <param name="destWidth">Destination size (width)</param>
    /// <param name="destHeight">Destination size (height)</param>
    /// <returns>the array of resized pixels</returns>
    public static byte[][] resizePixels(byte[][] pixels, int destWidth, int destHeight)
	{
		// Nearest-neighbour scaling to destWidth x destHeight.
		byte[][] compressArray = new byte[destHeight][];
		int destWidthInBytes = destWidth * CHANNELS;
		for (int i = 0; i < destHeight; i++)
		{
			compressArray[i] = new byte[destWidthInBytes];
		}

		// Source-to-destination ratios in 16.16 fixed point, with 1 added to bias the result
		// upward. For a 1920-byte (640 px) row scaled to 960 bytes, ratioX = 131073. Byte widths
		// divide the same way as pixel widths because both carry the factor 3.
		int ratioX = ((pixels[0].Length << 16) / destWidthInBytes) + 1;
		// GetLength(0) on a jagged array is its row count.
		int ratioY = ((pixels.GetLength(0) << 16) / destHeight) + 1;

		int x2;
		int y2;
		int pixel;

		for (int i = 0; i < destHeight; i++)
		{
			for (int j = 0; j < destWidth; j++)
			{
				// Source pixel column scaled back to a byte offset. With ratioX 131073, j = 319
				// gives (319*131073)>>16 = 638, so the read starts at byte 1914.
				x2 = ((j * ratioX) >> 16) * CHANNELS;
				y2 = (i * ratioY) >> 16;
				pixel = j * CHANNELS;

				compressArray[i][pixel] = pixels[y2][x2];
				compressArray[i][pixel + 1] = pixels[y2][x2 + 1];
				compressArray[i][pixel + 2] = pixels[y2][x2 + 2];
			}
		}

		return compressArray;
	}

    /// <summary>
    /// Crop Pixels between variables to get to the new sizes provided
    /// </summary>
    /// <param name="pixels">the snapshot to crop</param>
    /// <param name="destWidth">Destination size (width)</param>
    /// <param name="destHeight">Destination size (height)</param>
    /// <returns>the centered cropped pixels</returns>
    public static byte[][] cropPixels(byte[][] pixels, int destWidth, int destHeight)
	{

		// Centred crop. destWidth and destHeight must not exceed the source size; otherwise
		// startX/startY go negative or the copy runs past a row, and Array.Copy throws.
		int destWidthInBytes = destWidth * CHANNELS;
		// The margin is computed in pixels before converting to bytes, so the start stays on a
		// pixel boundary. For 640 px cropped to 480, (640-480)/2 = 80 px gives 240 bytes. An odd
		// margin rounds down, leaving the extra pixel on the right.
		int startX = ((pixels[0].Length/CHANNELS) - destWidth) / 2 * CHANNELS;
		int startY = (pixels.GetLength(0) - destHeight) / 2;
		byte[][] newArray = new byte[destHeight][];

		for (int i = 0; i < destHeight; i++)
		{
			newArray[i] = new byte[destWidthInBytes];
			// Each output row is a straight byte copy from the matching source row, offset by
			// startY rows and startX bytes.
			System.Array.Copy(pixels[startY + i], startX, newArray[i], 0, destWidthInBytes);
		}

		return newArray;
	}
	#endregion Public functions
}
