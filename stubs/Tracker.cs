// Stand-in for the engine's AR tracker and its video playback sample (global namespace): data sets read
// from their XML, one GameObject with an ImageTargetBehaviour per activated target, a status that the
// engine's part sets (TrackableBehaviour.SetStatus), and a plain video player that only keeps its state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public class TrackerManager
{
	private static TrackerManager instance;
	private readonly StateManager stateManager = new StateManager();
	private readonly ImageTracker imageTracker = new ImageTracker();

	public static TrackerManager Instance => instance ??= new TrackerManager();

	internal static void Reset() => instance = null;

	public StateManager GetStateManager() => stateManager;

	public T GetTracker<T>() where T : class => imageTracker as T;
}

public class StateManager
{
	public IEnumerable<TrackableBehaviour> GetTrackableBehaviours() => (TrackableBehaviour[])UnityEngine.Object.FindObjectsOfType(typeof(TrackableBehaviour));

	public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObject)
	{
		foreach (TrackableBehaviour behaviour in GetTrackableBehaviours().Where(behaviour => behaviour.Trackable == trackable))
		{
			Engine.Destroy(behaviour.gameObject);
		}
	}
}

public class ImageTracker
{
	private readonly List<DataSet> activeDataSets = new List<DataSet>();

	public DataSet CreateDataSet() => new DataSet();

	public IEnumerable<DataSet> GetActiveDataSets() => activeDataSets;

	public bool ActivateDataSet(DataSet dataSet)
	{
		activeDataSets.Add(dataSet);
		foreach (Trackable trackable in dataSet.GetTrackables())
		{
			new GameObject("New Game Object").AddComponent<ImageTargetBehaviour>().Trackable = trackable;
		}
		return true;
	}

	public bool DeactivateDataSet(DataSet dataSet) => activeDataSets.Remove(dataSet);

	/// <summary>
	/// In this stub destroyTrackables is ignored and no GameObject is destroyed; the tracker
	/// library destroys the trackables' behaviours when it is true.
	/// </summary>
	public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
	{
		dataSet.trackables.Clear();
		return true;
	}
}

public class DataSet
{
	public enum StorageType { STORAGE_ABSOLUTE }

	internal readonly List<Trackable> trackables = new List<Trackable>();

	public static bool Exists(string path, StorageType storageType) => File.Exists(path);

	/// <summary>Reads each ImageTarget element's name and size ("width height").</summary>
	public bool Load(string path, StorageType storageType)
	{
		try
		{
			foreach (XElement target in XDocument.Load(path).Descendants("ImageTarget"))
			{
				float[] size = ((string)target.Attribute("size")).Split(' ').Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
				trackables.Add(new Trackable { Name = (string)target.Attribute("name"), Size = new Vector2(size[0], size[1]) });
			}
			return true;
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
			return false;
		}
	}

	public IEnumerable<Trackable> GetTrackables() => trackables;

	public bool Contains(Trackable trackable) => trackables.Contains(trackable);
}

public class Trackable
{
	public string Name;
	public Vector2 Size;
}

public interface ITrackableEventHandler
{
	void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
}

public class TrackableBehaviour : MonoBehaviour
{
	public enum Status { NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

	private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
	private Status status;

	public Trackable Trackable { get; internal set; }
	public string TrackableName => Trackable.Name;

	public void RegisterTrackableEventHandler(ITrackableEventHandler handler) => handlers.Add(handler);

	/// <summary>The tracker's own part: a new status, reported to every registered handler.</summary>
	public void SetStatus(Status newStatus)
	{
		Status previousStatus = status;
		status = newStatus;
		handlers.ToList().ForEach(handler => handler.OnTrackableStateChanged(previousStatus, newStatus));
	}
}

public class ImageTargetBehaviour : TrackableBehaviour
{
	public Vector2 GetSize() => Trackable.Size;
}

public class VideoPlaybackBehaviour : MonoBehaviour
{
	private VideoPlayerHelper player;
	public string m_path;
	public bool KeepAspectRatio = true;
	public bool AutoPlay = true;

	/// <summary>Opened on first use, on the path set by then.</summary>
	public VideoPlayerHelper VideoPlayer => player ??= new VideoPlayerHelper(m_path);
	public VideoPlayerHelper.MediaState CurrentState => VideoPlayer.GetStatus();
}

public class VideoPlayerHelper
{
	public enum MediaState { REACHED_END, PAUSED, STOPPED, PLAYING, READY, ERROR }

	private MediaState state;

	public VideoPlayerHelper(string path)
	{
		// In this stub the state depends only on whether the path is an existing file, so a URL
		// gives ERROR and every later Play, Pause or Stop returns false.
		state = File.Exists(path) ? MediaState.READY : MediaState.ERROR;
	}

	public bool IsPlayableOnTexture() => true;

	public MediaState GetStatus() => state;

	/// <summary>
	/// In this stub Play only records PLAYING. Nothing is decoded, and the state changes only
	/// through ReachEnd, Pause or Stop.
	/// </summary>
	public bool Play(bool fullScreen, float seekPosition) => Set(MediaState.PLAYING);

	public bool Pause() => Set(MediaState.PAUSED);

	public bool Stop() => Set(MediaState.STOPPED);

	/// <summary>The player's own part: playback has come to the end of the file.</summary>
	public void ReachEnd() => Set(MediaState.REACHED_END);

	private bool Set(MediaState newState)
	{
		if (state == MediaState.ERROR)
		{
			return false;
		}
		state = newState;
		return true;
	}
}
