/*
 * Checks the gallery against photos written straight to disk. It lists them by each photo's last
 * write time, newest first, and a confirmed delete removes the shown photo and its thumbnail while
 * leaving the rest.
 */
using System;
using System.IO;
using System.Linq;
using LanmeRo;
using LanmeRo.Graphics;
using LanmeRo.Photo;
using UnityEngine;
using Xunit;

// The gallery in the start's scene, opened and used with its buttons: the landing screen's photo button, then the
// booth's gallery button.
public class PhotoGalleryTests
{
    private static string[] Thumbnails(Gallery gallery)
    {
        // Gives the file names of the thumbnails in the gallery's child order, taken from each
        // vignette's image URL.
        return gallery.GetComponentsInChildren<VignetteFeedback>().Select(v => Path.GetFileName(v.PhotoMiniature.GetComponent<ImageLoaderComponent>().ImageUrl)).ToArray();
    }

    [Fact]
    public void TheGalleryListsPhotosNewestFirstAndDeletingOneRemovesItAndItsThumbnail()
    {
        PhotoBoothTests.SceneAfterBoot();
        var photos = PhotoManager.Instance;
        if (Directory.Exists(photos.PathSave))
            photos.DeleteAllPhotosOnDisk();
        Directory.CreateDirectory(photos.PathThumbnailSave);
        // Every file holds the same 8x8 PNG, so only their times can order them.
        var png = new Texture2D(8, 8).EncodeToPNG();
        foreach (var (name, age) in new[] { ("a.png", 3), ("b.png", 1), ("c.png", 2) })
        {
            File.WriteAllBytes(Path.Combine(photos.PathSave, name), png);
            File.WriteAllBytes(Path.Combine(photos.PathThumbnailSave, name), png);
            // Only the photo's time is set: b is 1 hour old, c 2 and a 3, so newest first gives b,
            // c, a.
            File.SetLastWriteTime(Path.Combine(photos.PathSave, name), DateTime.Now.AddHours(-age));
        }

        var booth = PhotoBoothTests.OpenBooth();
        PhotoBoothTests.Tap(booth, "PhotoScreenUI/BtnGallery");
        var layer = UIManagerScript.Instance.appPopupLayer;
        Assert.True(PlayerLoop.Run(() => ScreenScene.Shown(layer) != null && ScreenScene.Shown(layer).GetComponent<Gallery>() != null, 5));
        var gallery = ScreenScene.Shown(layer).GetComponent<Gallery>();
        try
        {
            Assert.Equal(new[] { "b.png", "c.png", "a.png" }, Thumbnails(gallery));
            // The large view starts on the newest photo, b.
            Assert.EndsWith("b.png", gallery.GetComponentInChildren<SwipeHandler>().BottomContainer.GetComponentInChildren<ImageLoaderComponent>().ImageUrl);

            // Delete asks first; yes deletes the photo shown.
            PhotoBoothTests.Tap(gallery, "RightBtns/BtnDelete");
            Assert.True(gallery.ValidationHUD.activeInHierarchy);
            PhotoBoothTests.Tap(gallery, "ValidationHUD/BtnYes");
            // Wait until the list has dropped to two vignettes.
            Assert.True(PlayerLoop.Run(() => Thumbnails(gallery).Length == 2, 5));
            Assert.Equal(new[] { "c.png", "a.png" }, Thumbnails(gallery));
            Assert.False(File.Exists(Path.Combine(photos.PathSave, "b.png")));
            Assert.False(File.Exists(Path.Combine(photos.PathThumbnailSave, "b.png")));
            // c's thumbnail survives, because only the shown photo was deleted.
            Assert.True(File.Exists(Path.Combine(photos.PathThumbnailSave, "c.png")));
        }
        finally
        {
            // The gallery's back button goes back to the booth, then the booth's closes it.
            PhotoBoothTests.Tap(gallery, "TopMenu/BtnBack");
            // Booth() waits for the booth to be shown again before its back button closes it.
            PhotoBoothTests.CloseBooth(PhotoBoothTests.Booth());
        }
    }
}
