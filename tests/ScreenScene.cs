using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanmeRo;
using LanmeRo.Audio;
using LanmeRo.Carousel;
using LanmeRo.ConsoleConnection;
using LanmeRo.Graphics;
using LanmeRo.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start's scene for the screens' tests, past its boot sequence, with the start's prefabs: a test opens its screen
// as a person does, from the landing screen's buttons or the console's messages.
public class ScreenScene : IDisposable
{
    private readonly List<(string field, GameObject prefab)> _replaced = new List<(string, GameObject)>();

    public static UIManagerScript UI { get { return UIManagerScript.Instance; } }
    public static UIBuilderScript Builder { get { return UIBuilderScript.Instance; } }

    public ScreenScene()
    {
        AppScene.Ensure();
        Assert.True(PlayerLoop.Run(() => UnityEngine.Object.FindObjectOfType<BootSequence>() == null, 10));
        ClearPopups();
    }

    public virtual void Dispose()
    {
        foreach (var (field, prefab) in Enumerable.Reverse(_replaced))
            typeof(UIBuilderScript).GetField(field).SetValue(Builder, prefab);
        ClearPopups();
    }

    public static void ClearPopups()
    {
        UI.DisplayGamePopupScreen(null);
        UI.DisplayWaitingScreen(null);
        UI.DisplayAppPopupScreen(null);
        Assert.True(PlayerLoop.Run(() => Shown(UI.appPopupLayer) == null && Shown(UI.gamePopupLayer) == null && Shown(UI.waitingLayer) == null, 5));
    }

    // The builder's prefab of that field, for this test.
    public void Use(string field, GameObject prefab)
    {
        _replaced.Add((field, (GameObject)typeof(UIBuilderScript).GetField(field).GetValue(Builder)));
        typeof(UIBuilderScript).GetField(field).SetValue(Builder, prefab);
    }

    // A prefab asset as the scene file holds it, with its root's components.
    public static GameObject Prefab(string name, params Type[] components)
    {
        return GameObject.Prefab(name, components);
    }

    // A child (path "a/b") of a prefab, made with its components.
    public static GameObject Child(GameObject parent, string path, params Type[] components)
    {
        var transform = parent.transform;
        foreach (var name in path.Split('/'))
        {
            var next = transform.Find(name);
            if (next == null)
            {
                next = new GameObject(name).transform;
                next.SetParent(transform, false);
            }
            transform = next;
        }
        foreach (var type in components)
            transform.gameObject.AddComponent(type);
        return transform.gameObject;
    }

    // The landing screen, as the app shows it.
    public static GameObject Landing()
    {
        UI.DisplayLanding();
        return CurrentScreen;
    }

    // A tap on the button at that path under the object (the object itself for null): it must be shown and interactable.
    public static void Tap(GameObject parent, string path = null)
    {
        var button = (path == null ? parent.transform : parent.transform.Find(path)).GetComponent<Button>();
        Assert.True(button.gameObject.activeInHierarchy && button.interactable, path);
        button.onClick.Invoke();
    }

    // The screen that the UI layer shows, once its transition is over.
    public static GameObject CurrentScreen
    {
        get
        {
            var transition = UI.uiLayer.GetComponent<TransitionManager>();
            PlayerLoop.Run(() => !transition.transitionAnimator.GetBool("ShowTransition") && transition.contentContainer.transform.childCount == 1, 5);
            return Shown(transition.contentContainer);
        }
    }

    // The screen that the UI layer shows now, in a transition or not.
    public static GameObject ShownScreen
    {
        get { return Shown(UI.uiLayer.GetComponent<TransitionManager>().contentContainer); }
    }

    // The screen that a layer shows (a popup layer, or the UI layer's content).
    public static GameObject Shown(GameObject layer)
    {
        var t = layer.transform;
        return t.childCount == 0 ? null : t.GetChild(t.childCount - 1).gameObject;
    }

    // The prefabs of the screens the jobs reach, with the children their code finds.
    public static GameObject ErrorPopup()
    {
        var popup = Prefab("errorPopupPrefab", typeof(ErrorPopupController));
        var controller = popup.GetComponent<ErrorPopupController>();
        controller.errorText = Child(popup, "Text", typeof(Text)).GetComponent<Text>();
        controller.yesButton = Child(popup, "Yes", typeof(Button));
        controller.noButton = Child(popup, "No", typeof(Button));
        return popup;
    }

    public static GameObject Licenses()
    {
        var licenses = Prefab("licensesPrefab");
        licenses.tag = "LicensesScreen";
        Child(licenses, "BtnClose", typeof(Button));
        return licenses;
    }

    public static GameObject WizardContainer()
    {
        var wizard = Prefab("helpWizardContainerPrefab");
        wizard.tag = "ConnectionWizard";
        Child(wizard, "Scroll View/Viewport");
        Child(wizard, "Scroll View", typeof(ScrollRect));
        Child(wizard, "Container/Title Text", typeof(Text));
        Child(wizard, "Top Menu/Back", typeof(Image), typeof(ExitHelpWizardButton));
        Child(wizard, "Top Menu/Text", typeof(LocalizedText));
        return wizard;
    }

    public static GameObject ManualIP()
    {
        var content = Prefab("manualIPContentPrefab", typeof(ManualIPContent));
        var manual = content.GetComponent<ManualIPContent>();
        manual.platformDropdown = Child(content, "Platform", typeof(Dropdown)).GetComponent<Dropdown>();
        manual.gameDropdown = Child(content, "Game", typeof(Dropdown)).GetComponent<Dropdown>();
        manual.ipInputField = Child(content, "IP", typeof(InputField)).GetComponent<InputField>();
        manual.btnOk = Child(content, "btn_OK", typeof(Button)).GetComponent<Button>();
        return content;
    }

    // A prefab whose children (by path) are buttons, or texts for paths ending in "Text".
    public static GameObject Buttons(string name, params string[] paths)
    {
        var prefab = Prefab(name);
        foreach (var path in paths)
            Child(prefab, path, path.EndsWith("Text") ? typeof(Text) : typeof(Button));
        return prefab;
    }

    // The waiting panel: its text and background.
    public static GameObject WaitingPanel()
    {
        var panel = Prefab("waitingPanelPrefab", typeof(WaitingScreenController));
        Child(panel, "BG");
        panel.GetComponent<WaitingScreenController>().displayText = Child(panel, "Text", typeof(Text)).GetComponent<Text>();
        return panel;
    }

    // The carousel: rows of items (title, image, lock, button), a line of actions, the focused row's name.
    public void UseCarousel()
    {
        var carousel = Prefab("carouselContainerPrefab", typeof(LanmeRo.Carousel.Carousel));
        carousel.GetComponent<LanmeRo.Carousel.Carousel>().focusedCategoryNameLabel = Child(carousel, "Category", typeof(Text), typeof(Animator));
        var item = Prefab("carouselItemPrefab", typeof(CarouselItemScript));
        var view = item.GetComponent<CarouselItemScript>();
        view.title = Child(item, "Title", typeof(Text)).GetComponent<Text>();
        view.image = Child(item, "Image", typeof(ImageLoaderComponent)).GetComponent<ImageLoaderComponent>();
        view.lockedIcon = Child(item, "Locked");
        view.button = Child(item, "Button", typeof(CarouselButton)).GetComponent<CarouselButton>();
        var row = Prefab("rowPrefab", typeof(CarouselScroller));
        row.GetComponent<CarouselScroller>().itemPrefab = item;
        var rows = Prefab("verticalContainerPrefab", typeof(CarouselScroller));
        rows.GetComponent<CarouselScroller>().itemPrefab = row;
        var action = Prefab("actionItemPrefab", typeof(ActionItemScript));
        action.GetComponent<ActionItemScript>().button = Child(action, "Button", typeof(Button), typeof(Text)).GetComponent<Button>();
        var actions = Prefab("actionsCarouselPrefab", typeof(CarouselScroller));
        actions.GetComponent<CarouselScroller>().itemPrefab = action;
        Use("carouselContainerPrefab", carousel);
        Use("verticalContainerPrefab", rows);
        Use("actionsCarouselPrefab", actions);
        Use("waitingPanelPrefab", WaitingPanel());
    }

    private static readonly Dictionary<int, AudioSource> Sounds = new Dictionary<int, AudioSource>();

    // A sound of the scene file: an AudioClipScript under the audio manager, which registers it when it starts.
    public static AudioSource Sound(int id, AudioManagerScript.PlayMode mode, bool vibrate, params string[] clips)
    {
        if (!Sounds.ContainsKey(id))
        {
            var sound = new GameObject("sound " + id);
            sound.SetActive(false);
            var script = sound.AddComponent<AudioClipScript>();
            script.soundID = id;
            script.playMode = mode;
            script.vibrate = vibrate;
            script.audioClipList = clips.Select(clip => new AudioClip { name = clip }).ToList();
            sound.transform.SetParent(AudioManagerScript.Instance.transform, false);
            sound.SetActive(true);
            PlayerLoop.RunFrame();
            Sounds[id] = sound.GetComponent<AudioSource>();
        }
        return Sounds[id];
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.RunFrame();
    }

    // What the app prints (Debug.Log, Application.OpenURL, the audio device) while the action runs.
    public static string Output(Action action)
    {
        var old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return output.ToString();
    }
}
