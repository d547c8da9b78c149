// The start's scene: does the engine's part of loading the app's one scene (its file is not written). It builds the
// scene's root objects with the project's components that the code reaches on them, and one placeholder per prefab
// they reference.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using LanmeRo;
using LanmeRo.Audio;
using LanmeRo.Carousel;
using LanmeRo.ConsoleConnection;
using LanmeRo.DancerProfile;
using LanmeRo.Localization;
using LanmeRo.Lobby;
using LanmeRo.MediaPlayer;
using LanmeRo.Misc;
using LanmeRo.Network;
using LanmeRo.Photo;

internal static class Scene
{
    // By the field that references the prefab: the components the code takes from the root of its clone (their
    // RequireComponent partners come with them); BootSequence runs the boot screen from its root. Other prefabs are empty.
    private static readonly Dictionary<string, Type[]> Prefabs = new Dictionary<string, Type[]>
    {
        { "_resourceLoadWorkerPrefab", new[] { typeof(LanmeRo.Resources.LoadWorker) } },
        { "FullScreenPrefab", new[] { typeof(FullScreenController) } },
        { "bootSequencePrefab", new[] { typeof(BootSequence), typeof(RawImage) } },
        { "pressAContentPrefab", new[] { typeof(PressAContent) } },
        { "manualIPContentPrefab", new[] { typeof(ManualIPContent) } },
        { "imageButtonPrefab", new[] { typeof(Button) } },
        { "gameButtonPrefab", new[] { typeof(Button) } },
        { "consoleButtonPrefab", new[] { typeof(Button) } },
        { "consoleNoGameButtonPrefab", new[] { typeof(Button) } },
        { "saveAndContinueButtonPrefab", new[] { typeof(Button) } },
        { "carouselContainerPrefab", new[] { typeof(LanmeRo.Carousel.Carousel) } },
        { "verticalContainerPrefab", new[] { typeof(CarouselScroller) } },
        { "actionsCarouselPrefab", new[] { typeof(CarouselScroller) } },
        { "lobbyPrefab", new[] { typeof(CoachScreenController) } },
        { "pauseSliderPrefab", new[] { typeof(PauseSliderScript) } },
        { "textInfoPrefab", new[] { typeof(Text) } },
        { "scorePrefab", new[] { typeof(Text) } },
        { "wvcRecapPrefab", new[] { typeof(LocalizedText) } },
        { "errorPopupPrefab", new[] { typeof(ErrorPopupController) } },
        { "searchFieldPopupPrefab", new[] { typeof(SearchPopup) } },
        { "waitingPanelPrefab", new[] { typeof(WaitingScreenController) } },
        { "dancerCardPrefab", new[] { typeof(DancerProfileDataSetter) } },
        { "changeNameScreenPrefab", new[] { typeof(ChangeNameScreen) } },
    };

    // A GameObject[] prefab field (the coop recap's jewelPrefabs, one per diamond) gets this many placeholders.
    private const int ArrayLength = 5;

    public static void Build()
    {
        Wake(Create("WSManager", null, typeof(WSManagerScript)));
        Wake(Create("LocalizationManager", null, typeof(LocalizationManager)));
        // Before the Canvas: the sign-in SDK's Start makes OnlineEngine's services, and UIManagerScript.Start already
        // sends a tracking event. OnlineEngine subscribes to the SDK's events when it is made.
        Wake(Create("OnlineEngine", null, typeof(OnlineEngine), typeof(PlaygroundInitializer)));
        Wake(Create("SmartGlass", null, typeof(LanmeRo.Network.SmartGlass.ApplicationContext)));
        Wake(Create("ResourcesManager", null, typeof(LanmeRo.Resources.Manager)));
        Wake(Create("PhotoManager", null, typeof(PhotoManager)));
        Wake(Create("DancerProfileManager", null, typeof(DancerProfileManager)));
        var audio = Create("AudioManager", null, typeof(AudioManagerScript));
        audio.GetComponent<AudioManagerScript>().JdAudioMixer = new AudioMixer { name = "JdAudioMixer" };
        Wake(audio);

        var canvas = Create("Canvas", null, typeof(Canvas), typeof(UIManagerScript), typeof(UIBuilderScript));
        var ui = canvas.GetComponent<UIManagerScript>();
        ui.canvas = canvas.GetComponent<Canvas>();
        ui.uiLayer = Create("uiLayer", canvas, typeof(Animator), typeof(TransitionManager));
        var transition = ui.uiLayer.GetComponent<TransitionManager>();
        transition.transitionAnimator = ui.uiLayer.GetComponent<Animator>();
        transition.contentContainer = Create("contentContainer", ui.uiLayer, typeof(AdaptContent));
        var toolbar = Create("activityToolBarPrefab", canvas, typeof(ActivityToolBarScreen));
        toolbar.SetActive(false);
        canvas.GetComponent<UIBuilderScript>().activityToolBarPrefab = toolbar;
        ui.gamePopupLayer = Create("gamePopupLayer", canvas, typeof(Animator), typeof(PopupManager));
        ui.waitingLayer = Create("waitingLayer", canvas, typeof(Animator), typeof(PopupManager));
        ui.appPopupLayer = Create("appPopupLayer", canvas, typeof(Animator), typeof(PopupManager));
        // The layers' animator controllers are assets: their states that the code waits for.
        transition.transitionAnimator.States.Add(("ShowTransition", true, "Transition_Wait"));
        foreach (var layer in new[] { ui.gamePopupLayer, ui.waitingLayer, ui.appPopupLayer })
            layer.GetComponent<Animator>().States.Add(("FadeIn", false, "Fade_Idle"));
        var fullScreenContainer = Create("FullScreenContainer", canvas);
        Wake(canvas);

        var media = Create("MediaPlayerManager", null, typeof(MediaPlayerManager));
        media.GetComponent<MediaPlayerManager>().FullScreenContainer = fullScreenContainer;
        Wake(media);
        Wake(Create("ConnectionManager", null, typeof(ConnectionManager)));
        Wake(Create("Accelerometer", null, typeof(AccelerometerScript)));
        Wake(Create("JDTVNetwork", null, typeof(LanmeRo.JDTV.Network)));
        Wake(Create("NotificationManager", null, typeof(UIManagerScript).Assembly.GetType("NotificationManager")));
    }

    // An object as the scene file holds it: made asleep, so that its components wake together once their fields are set.
    private static GameObject Create(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        foreach (var type in components)
            go.AddComponent(type);
        if (parent != null)
            go.SetActive(true);
        return go;
    }

    // Fills the prefab fields still empty with placeholders, then wakes the root and its children.
    private static void Wake(GameObject root)
    {
        foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.GetValue(component) != null)
                    continue;
                if (field.FieldType == typeof(GameObject))
                    field.SetValue(component, Placeholder(field.Name));
                else if (field.FieldType == typeof(GameObject[]))
                    field.SetValue(component, Enumerable.Range(0, ArrayLength).Select(i => Placeholder(field.Name + i)).ToArray());
            }
        }
        Debug.Log("Scene: " + root.name + " wakes");
        root.SetActive(true);
    }

    private static GameObject Placeholder(string name)
    {
        Type[] components;
        return GameObject.Prefab(name, Prefabs.TryGetValue(name, out components) ? components : Type.EmptyTypes);
    }
}
