using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LanmeRo;
using LanmeRo.Graphics;
using LanmeRo.Photo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The gallery in the start's scene, opened from the booth as its gallery button does.
public class PhotoGalleryTests
{
    private static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name, types);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static void SetPrivate(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    // A prefab with the parts Gallery, GalleryCarousel and SwipeHandler reach.
    private static GameObject GalleryPrefab()
    {
        var root = GameObject.Prefab("galleryScreenPrefab", typeof(Gallery));
        var gallery = root.GetComponent<Gallery>();
        gallery.PhotoImagePrefab = GameObject.Prefab("PhotoImage", typeof(ImageLoaderComponent));
        foreach (var field in new[] { "EmptyState", "RightBtns", "TopMenu", "BottomMenu", "ValidationHUD" })
            typeof(Gallery).GetField(field).SetValue(gallery, Child(root, field));

        var swipe = Child(root, "Swipe", typeof(SwipeHandler)).GetComponent<SwipeHandler>();
        swipe.BottomContainer = Child(swipe.gameObject, "Bottom");
        swipe.TopContainer = Child(swipe.gameObject, "Top", typeof(RawImage));
        SetPrivate(gallery, "swipeHandler", swipe);

        var carousel = Child(root, "Carousel", typeof(GalleryCarousel)).GetComponent<GalleryCarousel>();
        carousel.TitleBackground = Child(root, "Title", typeof(RawImage)).GetComponent<RawImage>();
        carousel.Materials = new List<Material> { new Material() };
        carousel.Thumbnail = GameObject.Prefab("Thumbnail", typeof(Button), typeof(VignetteFeedback));
        var feedback = carousel.Thumbnail.GetComponent<VignetteFeedback>();
        feedback.PhotoMiniature = Child(carousel.Thumbnail, "Miniature", typeof(ImageLoaderComponent)).GetComponent<RawImage>();
        feedback.FeedbackSelection = Child(carousel.Thumbnail, "Selection");
        carousel.GalleryDateBlock = GameObject.Prefab("DateBlock", typeof(GalleryDateBlock));
        var block = carousel.GalleryDateBlock.GetComponent<GalleryDateBlock>();
        block.ColorBar = Child(carousel.GalleryDateBlock, "ColorBar", typeof(RawImage)).GetComponent<RawImage>();
        block.Date = Child(carousel.GalleryDateBlock, "Date", typeof(Text)).GetComponent<Text>();
        Child(carousel.GalleryDateBlock, "Thumbnails");
        SetPrivate(gallery, "galleryCarousel", carousel);
        return root;
    }

    private static string[] Thumbnails(Gallery gallery)
    {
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
        var png = new Texture2D(8, 8).EncodeToPNG();
        foreach (var (name, age) in new[] { ("a.png", 3), ("b.png", 1), ("c.png", 2) })
        {
            File.WriteAllBytes(Path.Combine(photos.PathSave, name), png);
            File.WriteAllBytes(Path.Combine(photos.PathThumbnailSave, name), png);
            File.SetLastWriteTime(Path.Combine(photos.PathSave, name), DateTime.Now.AddHours(-age));
        }

        var placeholder = UIBuilderScript.Instance.galleryScreenPrefab;
        UIBuilderScript.Instance.galleryScreenPrefab = GalleryPrefab();
        PhotoScreen.OnOpenGalleryScreen();
        UIBuilderScript.Instance.galleryScreenPrefab = placeholder;
        PlayerLoop.RunFrame();
        var gallery = UIManagerScript.Instance.appPopupLayer.GetComponentInChildren<Gallery>();
        try
        {
            Assert.Equal(new[] { "b.png", "c.png", "a.png" }, Thumbnails(gallery));
            Assert.EndsWith("b.png", gallery.GetComponentInChildren<SwipeHandler>().BottomContainer.GetComponentInChildren<ImageLoaderComponent>().ImageUrl);

            gallery.DeletePhoto();
            Assert.True(PlayerLoop.Run(() => Thumbnails(gallery).Length == 2, 5));
            Assert.Equal(new[] { "c.png", "a.png" }, Thumbnails(gallery));
            Assert.False(File.Exists(Path.Combine(photos.PathSave, "b.png")));
            Assert.False(File.Exists(Path.Combine(photos.PathThumbnailSave, "b.png")));
            Assert.True(File.Exists(Path.Combine(photos.PathThumbnailSave, "c.png")));
        }
        finally
        {
            gallery.ExitGallery();
            PhotoScreen.OnClosePhotoScreen();
            PlayerLoop.RunFrame();
        }
    }
}
