using System;
using LanmeRo;
using LanmeRo.JDTV;
using LanmeRo.MediaPlayer;
using LightJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The boot video and the JDTV player, on the VideoPlayer stand-in, in the start's scene.
public class MediaVideoTests
{
    // Plays one boot screen as UIManagerScript shows it; says whether the welcome popup came up.
    private static bool Boot()
    {
        var popups = UIManagerScript.Instance.appPopupLayer.GetComponent<PopupManager>();
        UIManagerScript.Instance.DisplayAppPopupScreen(null);
        Assert.True(PlayerLoop.Run(popups.isEmpty, 5));

        bool closed = false;
        BootSequence.CloseBootSequenceHandler onClose = () => closed = true;
        BootSequence.OnCloseBootSequence += onClose;
        var boot = UIBuilderScript.Instance.BuildBootSequence();
        try
        {
            Assert.True(PlayerLoop.Run(() => closed, 10));
        }
        finally
        {
            BootSequence.OnCloseBootSequence -= onClose;
        }
        Assert.Same(boot.GetComponent<VideoPlayer>().texture, boot.GetComponent<RawImage>().texture);
        UnityEngine.Object.Destroy(boot);
        Assert.NotNull(GameObject.Find("landingScreenPrefab"));
        return PlayerLoop.Run(() => !popups.isEmpty(), 1) && popups.transform.GetChild(0).name == "welcomeScreenPrefab(Clone)";
    }

    [Fact]
    public void TheBootVideoPlaysThenTheWelcomePopupOnTheFirstLaunchOnlyThenTheLanding()
    {
        PhotoBoothTests.SceneAfterBoot();
        PlayerPrefs.DeleteKey("NotAFirstLaunch");

        Assert.True(Boot());
        Assert.True(PlayerPrefs.HasKey("NotAFirstLaunch"));
        Assert.False(Boot());
    }

    // A JDTV item as its prefab holds it: ItemUI's controls and the Player on the VideoPlayer stand-in.
    private static ItemUI Item(JDTVModel model)
    {
        var root = new GameObject("item");
        root.SetActive(false);
        Func<string, Type[], GameObject> child = (name, types) =>
        {
            var go = new GameObject(name, types);
            go.transform.SetParent(root.transform, false);
            return go;
        };
        root.AddComponent<LayoutElement>();
        var item = root.AddComponent<ItemUI>();
        var player = root.AddComponent<VideoPlayer>().gameObject.AddComponent<Player>();
        item.LoadingGameObject = child("Loading", new[] { typeof(FadeGameObject) });
        item.BottomBarGameObject = child("BottomBar", new[] { typeof(FadeGameObject) });
        item.PlayPauseGameObject = child("PlayPause", new[] { typeof(UIPlayPause), typeof(FadeGameObject) });
        new GameObject("Play").transform.SetParent(item.PlayPauseGameObject.transform, false);
        new GameObject("Pause").transform.SetParent(item.PlayPauseGameObject.transform, false);
        item.FullScreenButton = child("FullScreen", new[] { typeof(UIFullScreenButton) }).GetComponent<UIFullScreenButton>();
        item.InteractionStopper = child("Stopper", Type.EmptyTypes);
        item.Progress = child("Progress", new[] { typeof(Slider) }).GetComponent<Slider>();
        item.Position = child("Position", new[] { typeof(Text) }).GetComponent<Text>();
        item.Duration = child("Duration", new[] { typeof(Text) }).GetComponent<Text>();
        item.Player = player;
        item.DetailsContainer = child("Details", Type.EmptyTypes);
        item.DetailsContainerOfficial = child("DetailsOfficial", Type.EmptyTypes);
        item.UserUi = child("User", new[] { typeof(UserUI) }).GetComponent<UserUI>();
        item.OfficialInfoUi = child("Official", new[] { typeof(OfficialInfoUI) }).GetComponent<OfficialInfoUI>();
        item.ExtraLayerFade = child("Extra", new[] { typeof(FadeGameObject) }).GetComponent<FadeGameObject>();
        item.DetailsButton = child("DetailsButton", new[] { typeof(ItemDetailsButton) }).GetComponent<ItemDetailsButton>();
        item.Views = child("Views", Type.EmptyTypes);
        new GameObject("ViewsNumber", typeof(Text)).transform.SetParent(item.Views.transform, false);
        item.Model = item.JdtvModel = model;
        player.OutputSurface = child("Surface", new[] { typeof(RawImage) }).GetComponent<RawImage>();
        player.ItemUI = item;
        player.VideoUri = model.VideoUrl;
        player.PreviewImageUri = model.PreviewImageUrl;
        root.SetActive(true);
        return item;
    }

    [Fact]
    public void PlayPauseAndSeekUpdateTheItemsControlsAndPast40PercentAViewIsPosted()
    {
        AppScene.Ensure();
        var model = JDTVModel.CreateFromJSON(JSON.Parse("{\"components\":[{\"__class\":\"JD_CarouselContentComponent_Autodance\",\"ugcId\":\"ugc-7\",\"views\":5,"
            + "\"content\":{\"autodance.mp4\":{\"url\":\"http://127.0.0.1/ugc-7.mp4\"},\"autodance_t0_m1.jpg\":{\"url\":\"\"}}}]}"), 0);
        var screen = JDTVScreenController.Instance;
        JDTVScreenController.Instance = GameObject.Prefab("JDTVScreen", typeof(JDTVScreenController)).GetComponent<JDTVScreenController>();
        var item = Item(model);
        var playPause = item.PlayPauseGameObject.transform;
        try
        {
            PlayerLoop.RunFrame();
            item.OnPlayButtonClicked();
            Assert.True(PlayerLoop.Run(() => item.Progress.value >= 200, 5));
            Assert.Equal("00:02", item.Duration.text);
            Assert.Same(item.GetComponent<VideoPlayer>().texture, item.Player.OutputSurface.texture);

            item.OnSurfaceClicked();
            item.OnPauseButtonClicked();
            Assert.True(playPause.GetChild(0).gameObject.activeSelf);
            var paused = item.Progress.value;
            PlayerLoop.Run(null, 0.2f);
            Assert.Equal(paused, item.Progress.value);
            Assert.False(model.Viewed);

            // Dragging the slider to the middle seeks there and plays on, past 40 %: the view is sent (its answer comes
            // in a later frame).
            item.OnSliderInteractionStart();
            item.Progress.value = 1000;
            item.OnSliderInteractionDrag();
            Assert.Equal("00:01", item.Position.text);
            item.OnSliderInteractionStop();
            Assert.True(playPause.GetChild(1).gameObject.activeSelf);
            Assert.True(PlayerLoop.Run(() => model.Viewed, 5));
            Assert.True(item.Progress.value >= 1000);
        }
        finally
        {
            item.Player.Pause();
            UnityEngine.Object.Destroy(item.gameObject);
            PlayerLoop.RunFrame();
            JDTVScreenController.Instance = screen;
        }
    }
}
