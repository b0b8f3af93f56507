/*
 * Tests how downloaded movie targets react to tracking. Each test starts its own content server
 * and runs the download scene against it. After one more frame it finds the "poster_Movie" and
 * "trailer_Movie" planes. Report sets a status on the TrackableBehaviour of a plane's parent, and
 * Video reaches the plane's player. Dispose closes the server.
 */
using System;
using UnityEngine;
using Xunit;
using MediaState = VideoPlayerHelper.MediaState;
using Status = TrackableBehaviour.Status;

public class TrackingTests : IDisposable
{
	private readonly ContentServer server = new ContentServer();
	private readonly GameObject poster, trailer;

	public TrackingTests()
	{
		TestScene.Reset();
		// The result of Run is not checked. The tests depend on the planes having been found.
		TestScene.Run(server.url);
		Engine.Frame();
		poster = GameObject.Find("poster_Movie");
		trailer = GameObject.Find("trailer_Movie");
	}

	public void Dispose() => server.Dispose();

	private static void Report(GameObject plane, Status status) => plane.transform.parent.GetComponent<TrackableBehaviour>().SetStatus(status);

	private static VideoPlayerHelper Video(GameObject plane) => plane.GetComponent<VideoPlaybackBehaviour>().VideoPlayer;

	[Fact]
	public void FoundShowsAndPlaysLostHides()
	{
		Assert.False(poster.renderer.enabled);
		// The track event for poster must appear in the log while the platform is Android. Back on
		// LinuxPlayer, finding trailer must not log one.
		Application.platform = RuntimePlatform.Android;
		Report(poster, Status.EXTENDED_TRACKED);
		Assert.True(poster.renderer.enabled && poster.GetComponent<Collider>().enabled);
		Assert.Equal(MediaState.PLAYING, Video(poster).GetStatus());
		Assert.Contains("de.ixvabex.ixvabex.plugin.Tracker.trackEvent(Tracker, Movie, poster)", TestScene.log.ToString());
		Report(poster, Status.NOT_FOUND);
		Assert.False(poster.renderer.enabled || poster.GetComponent<Collider>().enabled);
		Application.platform = RuntimePlatform.LinuxPlayer;
		Report(trailer, Status.TRACKED);
		Assert.DoesNotContain("trackEvent(Tracker, Movie, trailer)", TestScene.log.ToString());
	}

	[Fact]
	public void LostForMoreThanTwoSecondsPausesOnce()
	{
		Report(poster, Status.TRACKED);
		Report(poster, Status.NOT_FOUND);
		// Frames run until the summed frame time passes two seconds. Up to then the video must
		// keep playing, and it pauses on the next frame.
		for (float lost = 0; lost <= 2f; lost += Time.deltaTime)
		{
			Engine.Frame();
		}
		Assert.Equal(MediaState.PLAYING, Video(poster).GetStatus());
		Engine.Frame();
		Assert.Equal(MediaState.PAUSED, Video(poster).GetStatus());
		// After a manual restart a further frame leaves it playing, so the loss pauses it only
		// once.
		Video(poster).Play(false, 0);
		Engine.Frame();
		Assert.Equal(MediaState.PLAYING, Video(poster).GetStatus());
	}

	[Fact]
	public void FoundVideoStopsOthersOrPausesThemAfterItsEnd()
	{
		Report(poster, Status.TRACKED);
		Report(trailer, Status.TRACKED);
		// Finding trailer stops poster, which was playing.
		Assert.Equal((MediaState.STOPPED, MediaState.PLAYING), (Video(poster).GetStatus(), Video(trailer).GetStatus()));
		// Once poster has reached its end, detecting it again plays it and only pauses trailer.
		Video(poster).ReachEnd();
		Report(poster, Status.DETECTED);
		Assert.Equal((MediaState.PLAYING, MediaState.PAUSED), (Video(poster).GetStatus(), Video(trailer).GetStatus()));
	}
}
