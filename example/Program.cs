// The example: does the engine's part that the scene would do. It builds the scene's objects, runs the
// frames, clicks the debug screen's button, waits for the content packages and reports tracking.
// Usage: dotnet run --project example -- [baseUrl] [data folder]
using System;
using System.Linq;
using de.ixvabex.mobile.application;
using de.ixvabex.mobile.application.controller;
using UnityEngine;
using UnityEngine.UI;

// Without arguments the content comes from a server on this machine's port 8000, and the data goes
// to a folder named data under the current directory.
string baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8000/";
// Set before the root is added, so every script that reads persistentDataPath sees the absolute
// folder.
Application.persistentDataPath = System.IO.Path.GetFullPath(args.Length > 1 ? args[1] : "data");

// Start-up and the debug screen
GameObject root = new GameObject("ApplicationRoot");
// Adding the root runs its Awake at once, which starts the context. The frame after it runs Start
// on the new scripts, then OnGUI, which fills Engine.buttons.
root.AddComponent<ApplicationRoot>();
Engine.Frame();
foreach (GameObject o in Engine.objects.Where(o => o.transform.parent == root.transform))
{
	Console.WriteLine("Under " + root.name + ": " + o.name);
}
foreach ((Rect rect, string text) in Engine.buttons)
{
	Console.WriteLine("Button \"" + text + "\" at " + rect + " of a " + Screen.width + "x" + Screen.height + " screen");
}
Console.WriteLine("Clicking at " + Engine.buttons[0].rect.center);
// Click stores the point and runs one frame, so the first button drawn sees the click inside its
// rect during that frame's OnGUI.
Engine.Click(Engine.buttons[0].rect.center);

// Content packages
Animator preloader = new GameObject("Preloader").AddComponent<Animator>();
Text preloaderText = new GameObject("PreloaderText").AddComponent<Text>();
// baseUrl is set after AddComponent has run the controller's Awake, but before its Start, which
// comes in the next frame.
new GameObject("DownloadController").AddComponent<DownloadController>().baseUrl = baseUrl;
RunUntilFadedOut();
Console.WriteLine("Resuming the app");
// Clearing the state makes the second wait need a new FadeOutStart rather than end on the old one.
preloader.state = null;
// Sent only to started scripts, like leaving the app and coming back. The resume with false is
// what the second wait depends on.
Engine.Send("OnApplicationPause", true);
Engine.Send("OnApplicationPause", false);
RunUntilFadedOut();

// Tracking, as on Android
Application.platform = RuntimePlatform.Android;
// Collected once, after the content pass has built the targets. The statuses set below go to each
// trackable's registered handlers.
TrackableBehaviour[] trackables = (TrackableBehaviour[])UnityEngine.Object.FindObjectsOfType(typeof(TrackableBehaviour));
Engine.Frame();
PrintPlanes("Before any report");
foreach (TrackableBehaviour trackable in trackables)
{
	Console.WriteLine("Tracker: " + trackable.TrackableName + " TRACKED");
	trackable.SetStatus(TrackableBehaviour.Status.TRACKED);
}
Engine.Frame();
PrintPlanes("Found");
foreach (TrackableBehaviour trackable in trackables)
{
	trackable.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
}
// Each frame advances 1/30 s of engine time, so about 75 frames pass with every target lost.
for (float seconds = 0; seconds <= 2.5f; seconds += Time.deltaTime)
{
	Engine.Frame();
}
PrintPlanes("Lost for 2.5 s");

void RunUntilFadedOut()
{
	// The 60 s limit is wall-clock time. The scene and the preloader text are printed whether or
	// not the fade-out came.
	if (!Engine.RunUntil(() => preloader.state == "FadeOutStart", 60))
	{
		Console.WriteLine("The preloader did not fade out within 60 s.");
	}
	foreach (GameObject o in Engine.objects)
	{
		Console.WriteLine(o.name + " (parent " + (o.transform.parent ? o.transform.parent.gameObject.name : "-") + ") scale " + o.transform.localScale + " position " + o.transform.localPosition);
	}
	Console.WriteLine("Preloader text: " + preloaderText.text.Replace("\n", " | "));
}

void PrintPlanes(string title)
{
	Console.WriteLine(title + ":");
	foreach (Renderer renderer in UnityEngine.Object.FindObjectsOfType(typeof(Renderer)))
	{
		VideoPlaybackBehaviour video = renderer.GetComponent<VideoPlaybackBehaviour>();
		Texture texture = renderer.material.mainTexture;
		// Each renderer found must have a collider, and every plane but Link must have a video
		// behaviour. Link prints its texture size and the others their video state.
		Console.WriteLine("  " + renderer.gameObject.name + ": renderer " + renderer.enabled + ", collider " + renderer.GetComponent<Collider>().enabled
			+ (renderer.gameObject.name == "Link" ? ", texture " + texture.width + "x" + texture.height : ", video " + video.CurrentState));
	}
}
