/*
 * These are test fixtures for the download scene. ContentServer serves an in-memory map of files
 * over HTTP on a free loopback port and records each request. List and Archive overwrite entries
 * in that map so a test can set the package listing and the zip downloads. TestScene points
 * persistent data at a temp folder and sends console output into a log. It builds the preloader
 * objects and a DownloadController, then runs until the preloader enters "FadeOutStart".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using de.ixvabex.mobile.application.controller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A content server on loopback, first holding the files of stubs/content; a missing file answers 404.</summary>
sealed class ContentServer : IDisposable
{
	private readonly HttpListener listener = new HttpListener();
	/// <summary>
	/// Keys are paths relative to the content folder with forward slashes, such as "api/packages",
	/// matched without the leading slash.
	/// </summary>
	public readonly Dictionary<string, byte[]> files;
	/// <summary>
	/// Serve adds to this list from a background task, under a lock on the list.
	/// </summary>
	public readonly List<string> requests = new List<string>();
	public readonly string url;

	public ContentServer()
	{
		string dir = AppContext.BaseDirectory;
		// Climbs one directory per pass from the build output until a folder holding stubs/content
		// is found.
		while (!Directory.Exists(Path.Combine(dir, "stubs", "content")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		string content = Path.Combine(dir, "stubs", "content");
		files = Directory.GetFiles(content, "*", SearchOption.AllDirectories)
			.ToDictionary(file => Path.GetRelativePath(content, file).Replace('\\', '/'), File.ReadAllBytes);
		// Binding to port 0 lets the system choose a free port. The probe is stopped so
		// HttpListener can take that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		listener.Prefixes.Add(url);
		listener.Start();
		// Runs without being awaited, for the lifetime of the listener.
		Task.Run(Serve);
	}

	private async Task Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				// GetContextAsync throws once Dispose has closed the listener, which ends the
				// loop.
				return;
			}
			lock (requests)
			{
				requests.Add(context.Request.Url.PathAndQuery);
			}
			// The lookup ignores the query string, so "/api/packages?x=1" is served from
			// "api/packages".
			if (files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] body))
			{
				context.Response.OutputStream.Write(body);
			}
			else
			{
				// A missing file gets an empty 404 response. A found file gets the default status
				// with its bytes.
				context.Response.StatusCode = 404;
			}
			context.Response.Close();
		}
	}

	/// <summary>Lists packages (name, archive path), each with one "Movie" target of its own name.</summary>
	public void List(params (string name, string path)[] packages)
	{
		// Each entry becomes one package whose single Movie target shares its name, for example
		// "poster" with target path "poster.mp4".
		files["api/packages"] = JsonSerializer.SerializeToUtf8Bytes(new
		{
			packages = packages.Select(p => new
			{
				packageName = p.name,
				packagePath = p.path,
				targets = new[] { new { targetName = p.name, targetType = "Movie", targetPath = p.name + ".mp4", targetLink = "", scaleX = "1", scaleY = "1", positionX = "0", positionY = "0", positionZ = "0" } }
			})
		});
	}

	public void Archive(string path, params string[] entries)
	{
		MemoryStream memory = new MemoryStream();
		// The stream is left open, and disposing the archive writes its directory before ToArray
		// reads the bytes.
		using (ZipArchive zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
		{
			foreach (string entry in entries)
			{
				using StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open());
				// An .xml entry gets a config with one ImageTarget named after the entry, so
				// "poster.xml" names "poster". Other entries are empty.
				writer.Write(entry.EndsWith(".xml") ? "<QCARConfig><Tracking><ImageTarget name=\"" + Path.GetFileNameWithoutExtension(entry) + "\" size=\"100 50\" /></Tracking></QCARConfig>" : "");
			}
		}
		files["download/" + path] = memory.ToArray();
	}

	public void Dispose() => listener.Close();
}

/// <summary>The scene that the example builds: "Preloader", "PreloaderText" and the DownloadController.</summary>
static class TestScene
{
	public static Animator preloader;
	public static Text preloaderText;
	public static StringWriter log;

	static TestScene()
	{
		// This runs once, before any member is used, so every test shares the same data folder.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ar-app-tests");
	}

	public static string Content => Path.Combine(Application.persistentDataPath, "content");

	/// <summary>A new scene and log; the content folder is emptied unless keepContent.</summary>
	public static void Reset(bool keepContent = false)
	{
		Engine.Reset();
		Application.platform = RuntimePlatform.LinuxPlayer;
		// Everything written to the console from here on lands in log, which the tests search.
		Console.SetOut(log = new StringWriter());
		if (!keepContent && Directory.Exists(Content))
		{
			Directory.Delete(Content, true);
		}
	}

	/// <summary>Starts the download controller and runs until the preloader fades out.</summary>
	public static bool Run(string baseUrl, int seconds = 10)
	{
		preloader = new GameObject("Preloader").AddComponent<Animator>();
		preloaderText = new GameObject("PreloaderText").AddComponent<Text>();
		new GameObject("DownloadController").AddComponent<DownloadController>().baseUrl = baseUrl;
		return FadesOut(seconds);
	}

	public static bool FadesOut(int seconds = 10)
	{
		// The state is cleared first so that a fade-out from an earlier run cannot satisfy the
		// wait. This lets FadesOut be called again.
		preloader.state = null;
		// Returns false if the preloader does not reach "FadeOutStart" within the given seconds.
		return Engine.RunUntil(() => preloader.state == "FadeOutStart", seconds);
	}
}
