using System;
using System.IO;
using System.Reflection;
using LanmeRo;
using LanmeRo.Graphics;
using LanmeRo.Photo;
using LanmeRo.Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The photo booth's save path in the start's scene: PhotoScreen, then PhotoManager's thread and events.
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

    // Opens the booth as the landing screen's photo button does, on a prefab with the parts its code reaches.
    internal static PhotoScreen OpenBooth()
    {
        var root = GameObject.Prefab("photoScreenPrefab", typeof(PhotoScreen));
        Func<string, Type[], GameObject> child = (name, types) =>
        {
            var go = new GameObject(name, types);
            go.transform.SetParent(root.transform, false);
            return go;
        };
        var screen = root.GetComponent<PhotoScreen>();
        screen.CamContainer = child("Cam", new[] { typeof(RawImage), typeof(AspectRatioFitter) }).GetComponent<RawImage>();
        screen.PropsContainer = child("Props", new[] { typeof(RawImage) }).GetComponent<RawImage>();
        foreach (var field in new[] { "ValidationUI", "PhotoScreenUI", "WatermarkLogo", "PropsScalerShadow", "SwitchCamBtn", "SendDebugBtn", "BlackSolid", "FlashSolid" })
            typeof(PhotoScreen).GetField(field).SetValue(screen, child(field, Type.EmptyTypes));
        screen.CarouselProps = child("CarouselProps", new[] { typeof(CanvasGroup) });
        screen.ValidationText = child("ValidationText", new[] { typeof(Text) }).GetComponent<Text>();
        typeof(PhotoScreen).GetField("BlackSolidAnimator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, screen.BlackSolid.AddComponent<Animator>());

        var vignette = GameObject.Prefab("Vignette", typeof(Button), typeof(ImageLoaderComponent), typeof(VignetteFeedback));
        var feedback = vignette.GetComponent<VignetteFeedback>();
        feedback.PhotoMiniature = vignette.GetComponent<RawImage>();
        feedback.FeedbackSelection = new GameObject("Selection");
        feedback.FeedbackSelection.transform.SetParent(vignette.transform, false);
        screen.VignetteContainer = child("Vignettes", new[] { typeof(PropsCarousel) });
        screen.VignetteContainer.GetComponent<PropsCarousel>().VignettePrefab = vignette;

        var placeholder = UIBuilderScript.Instance.photoScreenPrefab;
        UIBuilderScript.Instance.photoScreenPrefab = root;
        var button = new GameObject("PhotoButton", typeof(PhotoButton));
        button.GetComponent<PhotoButton>().OpenPhoto();
        UnityEngine.Object.Destroy(button);
        UIBuilderScript.Instance.photoScreenPrefab = placeholder;
        PlayerLoop.RunFrame();
        return UIManagerScript.Instance.appPopupLayer.GetComponentInChildren<PhotoScreen>();
    }

    internal static (int, int) PngSize(string path)
    {
        var texture = new Texture2D(2, 2);
        Assert.True(texture.LoadImage(File.ReadAllBytes(path)));
        return (texture.width, texture.height);
    }

    // Shutter, then confirm; gives the saved photo's path once its thumbnail is written.
    internal static string TakePhoto(PhotoScreen screen, DeviceOrientation orientation)
    {
        string thumbnail = null;
        PhotoManager.ThumbnailSavedHandler onThumbnail = path => thumbnail = path;
        PhotoManager.Instance.OnThumbnailSavedHandler += onThumbnail;
        try
        {
            Input.deviceOrientation = orientation;
            screen.TakePhoto();
            screen.ValidPhoto();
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
                screen.Cancel();
            }
        }
    }
}
