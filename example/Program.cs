// The host's part of the client: builds the scene Unity would load (the App object with its
// 1080x1920 root canvas, and an EventSystem), then runs the stand-in player on typed commands.
// The first argument names the start page (HomeGround when none is given).
using System;
using LorneTor.AppMain;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

public static class ExampleHost
{
    public static App BuildScene(string startPage)
    {
        var app = new GameObject("App");
        var rootCanvas = new GameObject("RootCanvas");
        rootCanvas.transform.SetParent(app.transform, false);
        rootCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var component = app.AddComponent<App>();
        component.startPage = startPage;
        return component;
    }

    public static void Main(string[] args)
    {
        BuildScene(args.Length > 0 ? args[0] : "HomeGround");
        Player.Run(Console.In);
    }
}
