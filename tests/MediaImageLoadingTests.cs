using System.IO;
using LanmeRo.Graphics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// ImageLoaderComponent through Resources.Manager, its LoadWorkers and ImageLoadingCoroutine_JPGPNG, in the start's scene.
public class MediaImageLoadingTests
{
    private const string Url = "http://127.0.0.1:8091/images/avatars/507.png?v=1";

    // Sets the URL on a new image and gives the texture that reaches its RawImage.
    private static Texture Load(string url, out GameObject image)
    {
        image = new GameObject("image", typeof(ImageLoaderComponent));
        image.GetComponent<ImageLoaderComponent>().ImageUrl = url;
        var raw = image.GetComponent<RawImage>();
        Assert.True(PlayerLoop.Run(() => raw.texture != null, 5));
        return raw.texture;
    }

    [Fact]
    public void AnHttpOrLocalImageReachesItsRawImageAndTheDiskCacheServesItAgainAfterTheLastUserLetsGo()
    {
        AppScene.Ensure();
        GameObject image;
        Texture texture;
        using (new OnlineStandIn(8091))
            texture = Load(Url, out image);
        Assert.Equal((1, 1), (texture.width, texture.height));
        Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "resources", "http___127.0.0.1_8091_images_avatars_507.png_v=1")));

        Object.Destroy(image);
        Assert.True(PlayerLoop.Run(() => texture == null, 5));

        // The online services are gone: the second load comes from the disk cache.
        var cached = Load(Url, out image);
        Assert.Equal((1, 1), (cached.width, cached.height));
        Object.Destroy(image);

        Assert.Equal("black_bg", Load("local://black_bg", out image).name);
        Object.Destroy(image);

        // An address too long for a cache file name still gives its image, uncached.
        using (new OnlineStandIn(8091))
            texture = Load(Url + "&token=" + new string('t', 300), out image);
        Assert.Equal((1, 1), (texture.width, texture.height));
        Object.Destroy(image);

        // A loaded callback may ask for another image: both load, with no error.
        var manager = LanmeRo.Resources.Manager.Get();
        LanmeRo.Resources.Resource avatar = manager.NewResource("local://DancerProfile/avatar_loading", LanmeRo.Resources.Resource.EType.Texture), flag = null;
        Assert.DoesNotContain("Exception", ScreenScene.Output(() =>
        {
            manager.LoadResource(avatar, loaded =>
            {
                flag = manager.NewResource("local://Flags/FR", LanmeRo.Resources.Resource.EType.Texture);
                manager.LoadResource(flag, null);
            });
            Assert.True(PlayerLoop.Run(() => flag?.UnityResource != null, 5));
        }));
        foreach (var resource in new[] { avatar, flag })
        {
            manager.UnloadResource(resource, null);
            manager.ReleaseResource(resource);
        }
    }
}
