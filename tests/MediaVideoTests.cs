using LanmeRo;
using LanmeRo.JDTV;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The boot video and the video channel's player, on the VideoPlayer stand-in, in the start's scene.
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

    // The video channel's first item, opened signed in on the online stand-in: its Play, surface and Pause buttons; the
    // slider has no button, its handlers are called as its events call them.
    [Fact]
    public void PlayPauseAndSeekUpdateTheItemsControlsAndPast40PercentAViewIsPosted()
    {
        PhotoBoothTests.SceneAfterBoot();
        OnlineRun.Ensure();
        Assert.True(OnlineRun.Settles(OnlineEngine.Session.Login()));
        var channel = OnlineRun.OpenVideoChannel(OnlineRun.Landing());
        var item = channel.GetComponentsInChildren<ItemUI>()[0];
        var model = item.JdtvModel;
        var playPause = item.PlayPauseGameObject.transform;
        try
        {
            // The item's thumbnail from the online stand-in shows first.
            Assert.True(PlayerLoop.Run(() => item.Player.OutputSurface.texture != null, 5));
            ScreenScene.Tap(item.gameObject, "Content/PlayPause/Play");
            Assert.True(PlayerLoop.Run(() => item.Progress.value >= 200, 5));
            Assert.Equal("00:02", item.Duration.text);
            Assert.Same(item.Player.GetComponent<VideoPlayer>().texture, item.Player.OutputSurface.texture);

            ScreenScene.Tap(item.gameObject, "Content/Player");
            ScreenScene.Tap(item.gameObject, "Content/PlayPause/Pause");
            Assert.True(playPause.GetChild(0).gameObject.activeSelf);
            var paused = item.Progress.value;
            PlayerLoop.Run(null, 0.2f);
            Assert.Equal(paused, item.Progress.value);
            Assert.False(model.Viewed);
            // The controls hide, as their auto-hide does, and a tap on the surface while they fade out brings them back.
            item.Show(false);
            ScreenScene.Tap(item.gameObject, "Content/Player");
            PlayerLoop.Run(null, 0.3f);
            Assert.True(item.BottomBarGameObject.activeSelf);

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

            // A video that fails to load loads again at the next Play.
            Assert.True(PlayerLoop.Run(() => item.Progress.value == 0, 5));
            var uri = item.Player.VideoUri;
            item.Player.SetVideoURI(string.Empty);
            ScreenScene.Tap(item.gameObject, "Content/PlayPause/Play");
            Assert.True(playPause.GetChild(0).gameObject.activeSelf);
            item.Player.SetVideoURI(uri);
            Assert.Contains("VideoPlayer: " + uri, ScreenScene.Output(() => ScreenScene.Tap(item.gameObject, "Content/PlayPause/Play")));
        }
        finally
        {
            item.Player.Pause();
            ScreenScene.Tap(channel, "BtnQuit");
            Assert.True(OnlineRun.Settles(OnlineEngine.Session.Logout()));
        }
    }
}
