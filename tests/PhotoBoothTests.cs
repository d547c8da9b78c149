using System;
using System.IO;
using LanmeRo;
using LanmeRo.Photo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The photo booth's save path in the start's scene, through its buttons: PhotoScreen, then PhotoManager's thread and
// events.
public class PhotoBoothTests
{
    // The start's scene once its boot sequence is over, with no popup shown (the first launch's welcome popup would
    // replace a screen opened before).
    internal static void SceneAfterBoot()
    {
        AppScene.Ensure();
        Assert.True(PlayerLoop.Run(() => UnityEngine.Object.FindObjectOfType<BootSequence>() == null, 10));
        UIManagerScript.Instance.DisplayAppPopupScreen(null);
        Assert.True(PlayerLoop.Run(UIManagerScript.Instance.appPopupLayer.GetComponent<PopupManager>().isEmpty, 5));
    }

    // The photo screen that the app popup layer shows.
    internal static PhotoScreen Booth()
    {
        var layer = UIManagerScript.Instance.appPopupLayer;
        Assert.True(PlayerLoop.Run(() => ScreenScene.Shown(layer) != null && ScreenScene.Shown(layer).GetComponent<PhotoScreen>() != null, 5));
        return ScreenScene.Shown(layer).GetComponent<PhotoScreen>();
    }

    // Opens the booth as a person does, with the landing screen's photo button.
    internal static PhotoScreen OpenBooth()
    {
        ScreenScene.Tap(ScreenScene.Landing(), "PhotoButton");
        return Booth();
    }

    // A tap on the button at that path once it is shown and interactable: the booth's buttons wait for its camera
    // (PhotoScreen.WaitInitCam), and its shutter's come back once the shot is saved.
    internal static void Tap(Component screen, string path)
    {
        var button = screen.transform.Find(path).GetComponent<Button>();
        Assert.True(PlayerLoop.Run(() => button.gameObject.activeInHierarchy && button.interactable, 5), path);
        ScreenScene.Tap(screen.gameObject, path);
    }

    // The booth's back button: the app popup layer is empty again.
    internal static void CloseBooth(PhotoScreen screen)
    {
        Tap(screen, "PhotoScreenUI/BtnBack");
        Assert.True(PlayerLoop.Run(UIManagerScript.Instance.appPopupLayer.GetComponent<PopupManager>().isEmpty, 5));
    }

    internal static (int, int) PngSize(string path)
    {
        var texture = new Texture2D(2, 2);
        Assert.True(texture.LoadImage(File.ReadAllBytes(path)));
        return (texture.width, texture.height);
    }

    // The shutter's button, then the confirmation's; gives the saved photo's path once its thumbnail is written.
    internal static string TakePhoto(PhotoScreen screen, DeviceOrientation orientation)
    {
        string thumbnail = null;
        PhotoManager.ThumbnailSavedHandler onThumbnail = path => thumbnail = path;
        PhotoManager.Instance.OnThumbnailSavedHandler += onThumbnail;
        try
        {
            Input.deviceOrientation = orientation;
            Tap(screen, "PhotoScreenUI/BtnTakePhoto");
            Tap(screen, "ValidationUI/BtnValid");
            Assert.True(PlayerLoop.Run(() => thumbnail != null, 10));
        }
        finally
        {
            PhotoManager.Instance.OnThumbnailSavedHandler -= onThumbnail;
            Input.deviceOrientation = DeviceOrientation.Portrait;
        }
        return Path.Combine(PhotoManager.Instance.PathSave, Path.GetFileName(thumbnail));
    }

    [Fact]
    public void ThePropStartsAtTheCamerasZoomAMouseDragMovesItAndEachCameraKeepsItsFeedsShape()
    {
        SceneAfterBoot();
        var screen = OpenBooth();
        try
        {
            var prop = screen.PropsContainer.transform;
            var feed = screen.CamContainer.GetComponent<RectTransform>();
            Assert.True(PlayerLoop.Run(() => screen.SwitchCamBtn.GetComponent<Button>().interactable, 5));
            Assert.Equal(PhotoManager.Instance.GetBaseZoom(false), prop.localScale.x);

            // A mouse drag above the props' carousel moves the prop by the pointer's move.
            var drag = new UnityEngine.EventSystems.PointerEventData { pointerId = -1, pressPosition = new Vector2(0, 990), position = new Vector2(0, 1000), delta = new Vector2(10, 5) };
            var start = prop.position;
            screen.GetComponent<PhotoInput>().OnBeginDrag(drag);
            ScreenScene.Frames(1);
            screen.GetComponent<PhotoInput>().OnEndDrag(drag);
            Assert.Equal(start + new Vector3(10, 5, 0), prop.position);

            // The rear camera's feed is the front one's turned a quarter, whichever camera came first.
            feed.sizeDelta = new Vector2(200, 100);
            Tap(screen, "PhotoScreenUI/SwitchCamBtn");
            Assert.Equal(new Vector2(100, 200), feed.sizeDelta);
            Assert.Equal(PhotoManager.Instance.GetBaseZoom(true), prop.localScale.x);
            Tap(screen, "PhotoScreenUI/SwitchCamBtn");
            Assert.Equal(new Vector2(200, 100), feed.sizeDelta);
            Assert.Equal(PhotoManager.Instance.GetBaseZoom(false), prop.localScale.x);
        }
        finally
        {
            CloseBooth(screen);
        }
    }

    [Fact]
    public void SavingAPhotoWritesItAndItsThumbnailAndUploadsItToTheConsole()
    {
        using (var console = new PhotoConsole())
        {
            var screen = OpenBooth();
            try
            {
                var landscape = TakePhoto(screen, DeviceOrientation.LandscapeLeft);
                Assert.Equal((1280, 720), PngSize(landscape));
                Assert.Equal((80, 80), PngSize(Path.Combine(PhotoManager.Instance.PathThumbnailSave, Path.GetFileName(landscape))));
                Assert.True(PlayerLoop.Run(() => console.StandIn.Uploads.Length == 1, 5));
                Assert.Contains("HTTP upload 1280x720 PNG", string.Join("\n", console.StandIn.Received));

                // A second photo, with its own name (they have one-second resolution), meets a full console.
                console.StandIn.NoRoom = true;
                PlayerLoop.Run(() => !File.Exists(Path.Combine(PhotoManager.Instance.PathSave, string.Format("photo{0}.png", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")))), 2);
                var portrait = TakePhoto(screen, DeviceOrientation.Portrait);
                Assert.Equal((720, 1280), PngSize(portrait));
                var toast = "[Java] Toast " + LanmeRo.Localization.LocalizationManager.Instance.GetLocalizedString(LanmeRo.Localization.IDTag.PHOTO_TOAST_NOTENOUGHROOM);
                Assert.True(PlayerLoop.Run(() => console.Log.Contains(toast), 5));
                Assert.Contains("HTTP upload 720x1280 PNG", string.Join("\n", console.StandIn.Received));
                Assert.Single(console.StandIn.Uploads);
            }
            finally
            {
                CloseBooth(screen);
            }
        }
    }
}
