// The start's scene: does the engine's part of loading the app's one scene (its file is not written). It builds the
// scene's root objects with the project's components that the code reaches on them, and the prefabs they reference
// (Prefabs.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using LanmeRo;
using LanmeRo.Audio;
using LanmeRo.ConsoleConnection;
using LanmeRo.DancerProfile;
using LanmeRo.Localization;
using LanmeRo.MediaPlayer;
using LanmeRo.Misc;
using LanmeRo.Network;
using LanmeRo.Photo;

internal static class Scene
{
    // A GameObject[] prefab field (the coop recap's jewelPrefabs, one per diamond) gets this many prefabs.
    private const int ArrayLength = 5;

    // The sounds the code plays: the star counts and the gold move that the JD2015 console's messages give as
    // soundIndex, the photo booth's shutter and the lobby's coach tap.
    private static readonly int[] SoundIds = { 1, 2, 3, 4, 5, 6, 7, 99, 1000 };

    public static void Build()
    {
        Wake(Create("WSManager", null, typeof(WSManagerScript)));
        Wake(Create("LocalizationManager", null, typeof(LocalizationManager)));
        // Before the Canvas: the sign-in SDK's Start makes OnlineEngine's services, and UIManagerScript.Start already
        // sends a tracking event. OnlineEngine subscribes to the SDK's events when it wakes.
        Wake(Create("OnlineEngine", null, typeof(OnlineEngine), typeof(PlaygroundInitializer)));
        Wake(Create("SmartGlass", null, typeof(LanmeRo.Network.SmartGlass.ApplicationContext)));
        Wake(Create("ResourcesManager", null, typeof(LanmeRo.Resources.Manager)));
        Wake(Create("PhotoManager", null, typeof(PhotoManager)));
        Wake(Create("DancerProfileManager", null, typeof(DancerProfileManager)));
        var audio = Create("AudioManager", null, typeof(AudioManagerScript));
        audio.GetComponent<AudioManagerScript>().JdAudioMixer = new AudioMixer { name = "JdAudioMixer" };
        foreach (var id in SoundIds)
        {
            var sound = Create("Sound " + id, audio, typeof(AudioClipScript)).GetComponent<AudioClipScript>();
            sound.soundID = id;
            sound.audioClipList = new List<AudioClip> { new AudioClip { name = "sound " + id } };
        }
        Wake(audio);

        var canvas = Create("Canvas", null, typeof(Canvas), typeof(UIManagerScript), typeof(UIBuilderScript));
        var ui = canvas.GetComponent<UIManagerScript>();
        ui.canvas = canvas.GetComponent<Canvas>();
        ui.uiLayer = Create("uiLayer", canvas, typeof(Animator), typeof(TransitionManager));
        var transition = ui.uiLayer.GetComponent<TransitionManager>();
        transition.transitionAnimator = ui.uiLayer.GetComponent<Animator>();
        transition.contentContainer = Create("contentContainer", ui.uiLayer, typeof(AdaptContent));
        var toolbar = Create("activityToolBarPrefab", canvas, typeof(ActivityToolBarScreen));
        Prefabs.Click(toolbar, "PhotoButton", toolbar.GetComponent<ActivityToolBarScreen>().OpenPhoto);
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

    // Fills the prefab fields still empty with the start's prefabs, then wakes the root and its children.
    private static void Wake(GameObject root)
    {
        foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.GetValue(component) != null)
                    continue;
                if (field.FieldType == typeof(GameObject))
                    field.SetValue(component, Prefabs.Build(field.Name));
                else if (field.FieldType == typeof(GameObject[]))
                    field.SetValue(component, Enumerable.Range(0, ArrayLength).Select(i => Prefabs.Build(field.Name + i)).ToArray());
            }
        }
        Debug.Log("Scene: " + root.name + " wakes");
        root.SetActive(true);
    }
}
