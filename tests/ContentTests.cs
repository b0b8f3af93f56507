/*
 * Checks the content pass end to end against a local content server. Each test starts from a reset
 * scene and a fresh server, runs the scene against the server's URL, then inspects the server's
 * recorded requests, the files under TestScene.Content, the log and the GameObjects built. xUnit
 * makes a new instance per test, so the constructor's reset and Dispose's server shutdown bracket
 * every test. Some tests change the server's list or files, or stop the server, to reach the
 * offline and failure paths.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ContentTests : IDisposable
{
	private readonly ContentServer server = new ContentServer();

	public ContentTests()
	{
		TestScene.Reset();
	}

	public void Dispose() => server.Dispose();

	/// <summary>
	/// Only the actual value is rounded to five places before the texts are compared. For example,
	/// 0.099999994 becomes 0.1 and prints as the expected 0.1f does.
	/// </summary>
	private static void Near(Vector3 expected, Vector3 actual) => Assert.Equal(expected.ToString(), new Vector3(MathF.Round(actual.x, 5), MathF.Round(actual.y, 5), MathF.Round(actual.z, 5)).ToString());

	[Fact]
	public void PackageListIsAskedForThisDeviceAndSaved()
	{
		Assert.True(TestScene.Run(server.url));
		// The first request is the package list, keyed by this machine's device identifier.
		Assert.Equal("/api/packages?uuid=" + SystemInfo.deviceUniqueIdentifier, server.requests[0]);
		Assert.Equal(server.files["api/packages"], File.ReadAllBytes(Path.Combine(TestScene.Content, "packages.json")));
	}

	[Fact]
	public void OfflineUsesTheSavedPackageList()
	{
		TestScene.Run(server.url);
		// With the server stopped, every request fails. Reset with keepContent keeps the
		// packages.json and package folders saved by the first run.
		server.Dispose();
		TestScene.Reset(keepContent: true);
		Assert.True(TestScene.Run(server.url));
		Assert.Contains("Using offline mode.", TestScene.log.ToString());
		Assert.NotNull(GameObject.Find("poster_Movie"));
	}

	[Fact]
	public void OfflineAtFirstStartAsksAgainOnResume()
	{
		byte[] list = server.files["api/packages"];
		server.files.Remove("api/packages");
		// With no list served and none saved, the first run is expected not to fade out. Restoring
		// the list and resuming must then complete the pass.
		Assert.False(TestScene.Run(server.url, 1));
		server.files["api/packages"] = list;
		Engine.Send("OnApplicationPause", false);
		Assert.True(TestScene.FadesOut());
		Assert.NotNull(GameObject.Find("poster_Movie"));
	}

	[Fact]
	public void EmptyPackageListStillFadesOut()
	{
		server.List();
		Assert.True(TestScene.Run(server.url));
	}

	[Fact]
	public void MissingPackagesAreDownloadedExtractedAndLoaded()
	{
		TestScene.Run(server.url);
		// Skip(1) drops the package-list request, leaving the archive downloads in list order.
		Assert.Equal(new[] { "/download/cinema.zip", "/download/flyer.zip" }, server.requests.Skip(1));
		Assert.True(File.Exists(Path.Combine(TestScene.Content, "flyer", "media", "flyer.png")));
		// Each archive is removed once it has been extracted.
		Assert.Empty(Directory.GetFiles(TestScene.Content, "*.zip"));
		Assert.Equal(new[] { "poster", "trailer", "flyer" }, TrackerManager.Instance.GetStateManager().GetTrackableBehaviours().Select(t => t.TrackableName));
	}

	[Fact]
	public void BadPackagesAreSkippedAndTheRestLoaded()
	{
		server.List(("../x", "x.zip"), ("noset", "noset.zip"), ("good", "good.zip"));
		// noset's archive has no noset.xml, so its data set is not loaded, though its media is
		// still extracted. The ../evil.txt entry must not be written anywhere under the content
		// folder.
		server.Archive("noset.zip", "../evil.txt", "media/noset.mp4");
		server.Archive("good.zip", "good.xml", "media/good.mp4");
		Assert.True(TestScene.Run(server.url));
		string log = TestScene.log.ToString();
		Assert.Contains("Invalid package location: ../x", log);
		Assert.Contains("noset.xml does not exist", log);
		Assert.Contains("Skipping archive entry outside package folder: ../evil.txt", log);
		Assert.Empty(Directory.GetFiles(TestScene.Content, "evil.txt", SearchOption.AllDirectories));
		Assert.True(File.Exists(Path.Combine(TestScene.Content, "noset", "media", "noset.mp4")));
		Assert.NotNull(GameObject.Find("good_Movie"));
	}

	[Fact]
	public void FailedLastDownloadStillBuildsTheOthers()
	{
		// gone.zip is not served, so its download fails with 404 after good.zip has been fetched.
		server.List(("good", "good.zip"), ("gone", "gone.zip"));
		server.Archive("good.zip", "good.xml", "media/good.mp4");
		Assert.True(TestScene.Run(server.url));
		Assert.Contains("Downloading UnityPackage failed: 404", TestScene.log.ToString());
		Assert.NotNull(GameObject.Find("good_Movie"));
	}

	[Fact]
	public void UnlistedPackageFoldersAreDeleted()
	{
		Directory.CreateDirectory(Path.Combine(TestScene.Content, "stale"));
		Directory.CreateDirectory(Path.Combine(TestScene.Content, "flyer"));
		TestScene.Run(server.url);
		// stale is not listed and is removed. flyer is listed and kept, and cinema is downloaded.
		Assert.Equal(new[] { "cinema", "flyer" }, Directory.GetDirectories(TestScene.Content).Select(Path.GetFileName).Order());
	}

	[Fact]
	public void EachTargetGetsItsPlane()
	{
		TestScene.Run(server.url);
		GameObject movie = GameObject.Find("poster_Movie");
		Assert.Equal("poster", movie.transform.parent.gameObject.name);
		Near(new Vector3(0.16f, 0.1f, 0.09f), movie.transform.localScale);
		Assert.Equal(Path.Combine(TestScene.Content, "cinema", "media", "poster.mp4"), movie.GetComponent<VideoPlaybackBehaviour>().m_path);
		Near(new Vector3(0, 0.05f, 0), movie.transform.localPosition);
		GameObject link = GameObject.Find("Link");
		Assert.Equal("https://www.example.com/", link.GetComponent<VideoPlaybackBehaviour>().m_path);
		Near(new Vector3(-0.1f, 0.1f, -0.14f), link.transform.localScale);
		Near(new Vector3(0.02f, 0, -0.03f), link.transform.localPosition);
		// The Link plane's texture size comes from the PNG header of the served image.
		Assert.Equal((4, 2), (link.renderer.material.mainTexture.width, link.renderer.material.mainTexture.height));
		Assert.NotNull(link.transform.parent.gameObject.GetComponent<TrackableEventHandler>());
	}

	[Fact]
	public void ResumeRunsThePassAgainButNotDuringOne()
	{
		TestScene.Run(server.url);
		Engine.Send("OnApplicationPause", false);
		// The second resume comes while the first resume's pass is still running. Only two list
		// requests in all show that it was ignored, and a single poster behaviour shows the
		// targets were not duplicated.
		Engine.Send("OnApplicationPause", false);
		Assert.True(TestScene.FadesOut());
		Assert.Equal(2, server.requests.Count(r => r.StartsWith("/api/packages")));
		Assert.Single(TrackerManager.Instance.GetStateManager().GetTrackableBehaviours(), t => t.TrackableName == "poster");
		Assert.NotNull(GameObject.Find("poster_Movie"));
	}
}
