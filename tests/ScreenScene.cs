using System;
using System.IO;
using LanmeRo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start's scene for the screens' tests, past its boot sequence, with the start's prefabs: a test opens its screen
// as a person does, from the landing screen's buttons or the console's messages.
public class ScreenScene : IDisposable
{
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
        ClearPopups();
    }

    public static void ClearPopups()
    {
        UI.DisplayGamePopupScreen(null);
        UI.DisplayWaitingScreen(null);
        UI.DisplayAppPopupScreen(null);
        Assert.True(PlayerLoop.Run(() => Shown(UI.appPopupLayer) == null && Shown(UI.gamePopupLayer) == null && Shown(UI.waitingLayer) == null, 5));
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

    // The phone's back key, as UIManagerScript.Update sees it in the next frame.
    public static void Back()
    {
        Input.PressKey(KeyCode.Escape);
        Frames(3);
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
