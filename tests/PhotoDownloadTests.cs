using System.Collections.Generic;
using System.IO;
using LanmeRo.Models;
using LanmeRo.Photo;
using LanmeRo.Resources;
using UnityEngine;
using Xunit;

// The photos the console announces (JD_NewPhoto), saved by PhotoManager in the start's scene.
public class PhotoDownloadTests
{
    [Fact]
    public void ANewPhotoFromTheConsoleIsSavedWithItsThumbnailOnAFreshInstallAndAClimbingNameIsRefused()
    {
        AppScene.Ensure();
        var photos = PhotoManager.Instance;
        // Clears earlier photos so the test runs as on a fresh install.
        if (Directory.Exists(photos.PathSave))
            photos.DeleteAllPhotosOnDisk();

        // Two locations: a name that climbs out with ../ and a plain one.
        var message = "{\"__class\":\"JD_NewPhoto_ConsoleCommandData\",\"locations\":{\"../escaped\":\"/photos/escaped.png\",\"photo_1\":\"/photos/photo_1.png\"}}";
        using (var console = new PhotoConsole(message))
        {
            var thumbnail = Path.Combine(photos.PathThumbnailSave, "photo_1.png");
            Assert.True(PlayerLoop.Run(() => File.Exists(thumbnail), 10));
            Assert.Equal((1280, 720), PhotoBoothTests.PngSize(Path.Combine(photos.PathSave, "photo_1.png")));
            Assert.Equal((80, 80), PhotoBoothTests.PngSize(thumbnail));
            Assert.False(File.Exists(Path.Combine(photos.PathSave, "../escaped.png")));
            Assert.DoesNotContain("HTTP GET /photos/escaped.png", console.StandIn.Received);
        }
    }

    // The download starts (the routine waits on it) only for a name whose photo and thumbnail both stay in their folders.
    [Fact]
    public void ThePhotoNameMustKeepThePhotoAndItsThumbnailInTheirFolders()
    {
        AppScene.Ensure();
        var resources = Manager.Get();
        var server = resources.ResourceServer;
        // A resource server is set so the routine has somewhere to download from; the finally puts
        // the previous one back.
        resources.ResourceServer = new ConsoleServer { IP = "127.0.0.1", Type = ConsoleServer.ConsoleType.PS4 };
        try
        {
            var starts = new Dictionary<string, bool>();
            // A first MoveNext of true means the routine yielded while waiting on its download;
            // false means it ended at once and refused the name.
            foreach (var name in new[] { "new_photo", "../x", "../JustDanceX/x", "../JustDance/x" })
                starts[name] = PhotoManager.Instance.DownloadPhotoFromConsole(new KeyValuePair<string, string>(name, "/photos/" + name)).MoveNext();

            Assert.Equal(new Dictionary<string, bool>
            {
                { "new_photo", true }, { "../x", false }, { "../JustDanceX/x", false }, { "../JustDance/x", false }
            }, starts);
        }
        finally
        {
            resources.ResourceServer = server;
        }
    }
}
