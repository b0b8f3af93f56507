/*
 * Shows or hides everything under a tracked image target as tracking is gained or lost, and drives
 * that target's video. Start registers this handler with the TrackableBehaviour on the same object
 * and hides the content at once. The tracker then calls OnTrackableStateChanged, which routes to
 * OnTrackingFound or OnTrackingLost. Found enables renderers and colliders, reports an event on
 * Android, and starts the child video while stopping or pausing other videos. Lost disables them
 * and starts a timer that Update uses to pause a playing video once more than two seconds have
 * passed.
 */
using UnityEngine;
using System.Runtime.InteropServices;
/// <summary>
/// A custom handler that implements the ITrackableEventHandler interface.
/// </summary>
public class TrackableEventHandler : MonoBehaviour, ITrackableEventHandler 
{
	
	// track function
	[DllImport ("__Internal")]
	public static extern void track(string category, string action, string label);

	#region PRIVATE_MEMBER_VARIABLES
 
	private TrackableBehaviour mTrackableBehaviour;
    /// <summary>
    /// This is set on the first found event and never cleared, so the pause timer runs only after
    /// the target has been seen once.
    /// </summary>
    private bool mHasBeenFound;
	/// <summary>
	/// True from a lost event until the pause check fires or tracking is found again.
	/// </summary>
	private bool mLostTracking;
    /// <summary>
    /// Seconds since the latest lost event, counted only while both flags above are true.
    /// </summary>
    private float mSecondsSinceLost;

    #endregion // PRIVATE_MEMBER_VARIABLES



    #region UNITY_MONOBEHAVIOUR_METHODS
    
    void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
		// This hides the content until the first found event; because mHasBeenFound is still
		// false, it does not start the pause timer.
		OnTrackingLost();
    }
	
	
	void Update()
	{
        if (mHasBeenFound && mLostTracking)
        {
            // Pause video if tracking has been lost for a few seconds.
            if (mSecondsSinceLost > 2.0f)
            {
                VideoPlaybackBehaviour videoPlaybackBehaviour = 
                    GetComponentInChildren<VideoPlaybackBehaviour>();
                // Only a PLAYING video is paused. The flag below is still cleared when there is no
                // video or it is not playing, so the check runs once per loss.
                if (videoPlaybackBehaviour != null
                    && videoPlaybackBehaviour.CurrentState == VideoPlayerHelper.MediaState.PLAYING)
                {
                    videoPlaybackBehaviour.VideoPlayer.Pause();
                }
                mLostTracking = false;
            }
            // Time is added after the check, so the pause lands on the first frame where the sum
            // already exceeds 2. For example, at 60 frames per second that is about 122 frames
            // after the loss.
            mSecondsSinceLost += Time.deltaTime;
        }
	}
	
    #endregion // UNITY_MONOBEHAVIOUR_METHODS



    #region PUBLIC_METHODS
	
	/// <summary>
	/// Implementation of the ITrackableEventHandler function called when the
	/// tracking state changes.
	/// </summary>
    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus)
    {
        // Detected, tracked and extended-tracked all count as found; every other status hides the
        // content.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            OnTrackingFound();
        }
        else
        {
            OnTrackingLost();
        }
    }

    #endregion // PUBLIC_METHODS



    #region PRIVATE_METHODS


    private void OnTrackingFound()
    {
        // Covers this object and its active children.
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>();
        Collider[] colliderComponents = GetComponentsInChildren<Collider>();

        // Enable rendering:
        foreach (Renderer component in rendererComponents)
        {
            component.enabled = true;
        }

        // Enable colliders:
        foreach (Collider component in colliderComponents)
        {
            component.enabled = true;
        }

        VideoPlaybackBehaviour videoPlaybackBehaviour = 
            GetComponentInChildren<VideoPlaybackBehaviour>();

		string category = "Tracker";
		string action = "Movie";
		// The trackable's name is the event label, so each target is reported separately.
		string label = mTrackableBehaviour.TrackableName;

		// Reporting runs only on Android, through a Java plugin class that is looked up on every
		// found event; other platforms skip it.
		if (Application.platform == RuntimePlatform.Android)
		{
			AndroidJavaClass pluginClass = new AndroidJavaClass("de.ixvabex.ixvabex.plugin.Tracker");
			AndroidJavaObject pluginInstance = pluginClass.CallStatic<AndroidJavaObject>("instance");
			pluginInstance.Call<string>("trackEvent", category, action, label);
		}


        // Autoplay needs a video child with AutoPlay set whose player can render onto a texture.
        if (videoPlaybackBehaviour != null 
            && videoPlaybackBehaviour.AutoPlay
            && videoPlaybackBehaviour.VideoPlayer.IsPlayableOnTexture())
        {       
            VideoPlayerHelper.MediaState state = videoPlaybackBehaviour.VideoPlayer.GetStatus();
            // A paused, ready or stopped video is played after stopping other videos that are
            // playing or paused. A video that reached its end is played after only pausing other
            // playing videos.
            if (state == VideoPlayerHelper.MediaState.PAUSED || state == VideoPlayerHelper.MediaState.READY || state == VideoPlayerHelper.MediaState.STOPPED  )
            {
                StopOtherVideos(videoPlaybackBehaviour);
                videoPlaybackBehaviour.VideoPlayer.Play(false, 0);
            }
            else if (state == VideoPlayerHelper.MediaState.REACHED_END)
            {
                PauseOtherVideos(videoPlaybackBehaviour);
                videoPlaybackBehaviour.VideoPlayer.Play(false, 0);
            }
        }
        // Marks the target as seen, which arms the timer in Update, and cancels any pause still
        // pending from an earlier loss.
        mHasBeenFound = true;
        mLostTracking = false;
    }


    private void OnTrackingLost()
    {
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>();
        Collider[] colliderComponents = GetComponentsInChildren<Collider>();

        // Disable rendering:
        foreach (Renderer component in rendererComponents)
        {
            component.enabled = false;
        }

        // Disable colliders:
        foreach (Collider component in colliderComponents)
        {
            component.enabled = false;
        }

        // Every loss restarts the timer, so the two-second wait counts from the latest loss.
        mLostTracking = true;
        mSecondsSinceLost = 0;
    }

    /// <summary>
    /// Searches the whole scene, so videos on other targets are stopped as well.
    /// </summary>
    private void StopOtherVideos(VideoPlaybackBehaviour currentVideo)
    {
        VideoPlaybackBehaviour[] videoPlaybackBehaviours = 
                (VideoPlaybackBehaviour[]) FindObjectsOfType(typeof(VideoPlaybackBehaviour)); 
        foreach (VideoPlaybackBehaviour videoPlaybackBehaviour in videoPlaybackBehaviours)
        {
            if (videoPlaybackBehaviour != currentVideo)
            {
                if (videoPlaybackBehaviour.CurrentState == 
                                VideoPlayerHelper.MediaState.PLAYING || 
                    videoPlaybackBehaviour.CurrentState == 
                                VideoPlayerHelper.MediaState.PAUSED)
                {
                    videoPlaybackBehaviour.VideoPlayer.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Unlike StopOtherVideos, this pauses only other videos that are PLAYING and leaves paused
    /// ones as they are.
    /// </summary>
    private void PauseOtherVideos(VideoPlaybackBehaviour currentVideo)
    {
        VideoPlaybackBehaviour[] videoPlaybackBehaviours = 
                (VideoPlaybackBehaviour[])FindObjectsOfType(typeof(VideoPlaybackBehaviour)); 
        foreach (VideoPlaybackBehaviour videoPlaybackBehaviour in videoPlaybackBehaviours)
        {
            if (videoPlaybackBehaviour != currentVideo && 
                videoPlaybackBehaviour.CurrentState == VideoPlayerHelper.MediaState.PLAYING)
            {
                videoPlaybackBehaviour.VideoPlayer.Pause();
            }
        }
    }

    #endregion // PRIVATE_METHODS
}
