/*
 * Fetches the package list from the server and turns it into package and target models. It
 * downloads and unpacks missing content archives into a local content folder, loads each package's
 * image dataset into the tracker, and builds a video or image plane on each matched target. Start
 * and every resume run checkApi, which first tears down all active datasets and resets the shared
 * counters. downloadPackages parses the saved JSON and either loads each package at once or counts
 * it for downloadMissingPackages. Each load or failure passes through setBehavioursToTargetModels,
 * which counts loaded packages and starts generateGameObjects when the count reaches the total.
 */
using System;
using System.Globalization;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace de.ixvabex.mobile.application.controller
{
public class DownloadController : MonoBehaviour
{
	/// <summary>
	/// The value is joined directly with "api/packages" and "download/", so it must end with a path
	/// separator.
	/// </summary>
	public string baseUrl;

	private Animator preloader;
	private ArrayList packageList;
	/// <summary>
	/// Number of packages in the current JSON; generation starts when packagesLoaded reaches it.
	/// </summary>
	private int packagesToLoad;
	private int packagesLoaded;
	/// <summary>
	/// Together with packagesDownloaded this feeds the progress text, which shows
	/// packagesDownloaded+1 as the current package, e.g. "Paket 2 / 3" while the second of three
	/// downloads runs.
	/// </summary>
	private int packagesToDownload;
	private int packagesDownloaded;
	private Text preloaderText;

	/// <summary>
	/// True from the start of checkApi until generateGameObjects ends, or until the offline path
	/// finds no saved list. While true, resuming does not start another pass.
	/// </summary>
	private bool isDownloading;

	private float timer;
	private static Dictionary<string, int> ac;

	/// <summary>
	/// All package folders, archives and packages.json sit directly under this folder.
	/// </summary>
	private static string downloadPath = Application.persistentDataPath + "/content";

    /// <summary>
    /// Objects named "Preloader" and "PreloaderText" must exist in the scene for these lookups.
    /// </summary>
    void Start()
	{
		Debug.Log("Initializing the download controller...");
		preloader = GameObject.Find("Preloader").GetComponent<Animator>();
		preloaderText = GameObject.Find("PreloaderText").GetComponent<Text>();
		StartCoroutine(checkApi());
	}

	/// <summary>
	/// Only resuming (pauseStatus false) triggers a refresh, and not while a download pass is still running,
	/// since checkApi resets the counters and package list mid-download.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		Debug.Log("OnApplicationPause: " + pauseStatus);

		// wenn app aufgeweckt wird, nachschauen ob neue targets vorliegen
		// nur bei neueinstieg! falls noch im Download, nicht unterbrechen
		if (!pauseStatus && !isDownloading) {
			StartCoroutine (checkApi ());
		}
	}
		
	/**
	 * @description Download a list of packages contained within our api, download missing packages from content server
	 */
	private IEnumerator checkApi()
	{
		// deactivate and destroy all datasets
		IEnumerable<TrackableBehaviour> trackableBehaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
		// Created on first run so later writes of packages.json and the archives have a folder.
		DirectoryInfo directoryInfo = new DirectoryInfo(downloadPath);
		if (!directoryInfo.Exists)
		{
			directoryInfo.Create();
		}

		Debug.Log("Set no backup flag for: " + downloadPath);

		FileInfo fileInfo = new FileInfo(Application.persistentDataPath + "/unity.txt");

		// elements gathering
		preloader = GameObject.Find("Preloader").GetComponent<Animator>();
		preloaderText = GameObject.Find("PreloaderText").GetComponent<Text>();

		// Reset before the request is awaited, so a refresh starts from empty counts and a new
		// list, and the previous models are dropped.
		packageList = new ArrayList ();
		packagesLoaded = 0;
		packagesDownloaded = 0;
		packagesToDownload = 0;
		packagesToLoad = 0;
		isDownloading = true;

		// remove all offline and vuforia assets
		ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();

		IEnumerable<DataSet> dataSets = imageTracker.GetActiveDataSets();

		// The datasets are copied first and destroyed after the enumeration ends, so the active
		// set is not changed while it is being enumerated.
		List<DataSet> dataSetsToDeactivate = new List<DataSet>();

		StateManager stateManager = TrackerManager.Instance.GetStateManager();

		foreach (DataSet ds in dataSets)
		{
			dataSetsToDeactivate.Add(ds);
			IEnumerable<Trackable> trackables = ds.GetTrackables();
			foreach (Trackable trackable in trackables)
			{
				// Removes the scene behaviours of each trackable before its dataset is destroyed.
				stateManager.DestroyTrackableBehavioursForTrackable(trackable, true);
			}
		}

		// Each dataset is deactivated before it is destroyed.
		for (int i = 0; i < dataSetsToDeactivate.Count; i++)
		{
			imageTracker.DeactivateDataSet(dataSetsToDeactivate[i]);
			imageTracker.DestroyDataSet(dataSetsToDeactivate[i], false);
		}

		// Frees assets and memory left by the destroyed datasets before new content is loaded.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		// Download packages.json
		preloaderText.text = "Verbinde zum Server...";
		Debug.Log ("Calling API: " + baseUrl + "api/packages?uuid=" + SystemInfo.deviceUniqueIdentifier);
		WWW www = new WWW (baseUrl + "api/packages?uuid=" + SystemInfo.deviceUniqueIdentifier);
		// Suspends the coroutine until the request completes or fails.
		yield return www;

		// On a network error the packages.json from an earlier run is used; if none was ever
		// saved, the pass ends here and the next resume calls the api again.
		if (www.error != null)
		{
			Debug.LogError("Error calling the api. Using offline mode.");
			if (!File.Exists(downloadPath + "/packages.json")) {
				isDownloading = false;
				yield break;
			}
			// The packages.json kept from the last successful call is used, so packages already on
			// disk still load.
			downloadPackages();
			yield break;
		}

		// save container if api is ok
		File.WriteAllBytes(downloadPath + "/packages.json", www.bytes);

		// load downloaded packages.json
		downloadPackages();
	}

	/// <summary>
	/// Reads the saved packages.json and builds a PackageModel per entry with its TargetModels. A
	/// package whose folder already exists is loaded at once; the rest are counted for download.
	/// Each target's scale and position fields must hold numeric strings.
	/// </summary>
	private void downloadPackages() {
		FileInfo jsonFile = new FileInfo(downloadPath + "/packages.json");
		
		string json = File.ReadAllText(jsonFile.FullName);
		SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(json);


		// This is the total that setBehavioursToTargetModels compares packagesLoaded against.
		packagesToLoad = jsonNode["packages"].Count;

		for(int i = 0; i < packagesToLoad; i++) {

			PackageModel package = new PackageModel();

			// Added before parsing, so removeUnusedPackages and the download loop see every
			// package, in JSON order.
			packageList.Add(package);

			// package
			package.packageName = jsonNode["packages"][i]["packageName"];
			package.packagePath = jsonNode["packages"][i]["packagePath"];
			
			for(int j = 0; j < jsonNode["packages"][i]["targets"].Count; j++) {

				TargetModel target = new TargetModel();
				target.package = package;

				target.targetName = jsonNode["packages"][i]["targets"][j]["targetName"];
				target.targetPath = jsonNode["packages"][i]["targets"][j]["targetPath"];
				target.targetType = jsonNode["packages"][i]["targets"][j]["targetType"];
				target.targetLink = jsonNode["packages"][i]["targets"][j]["targetLink"];

				// Invariant culture keeps the dot as decimal separator whatever the device locale;
				// under German settings "1.5" would otherwise parse as 15.
				target.scaleX = float.Parse(jsonNode["packages"][i]["targets"][j]["scaleX"], CultureInfo.InvariantCulture.NumberFormat);
				target.scaleY = float.Parse(jsonNode["packages"][i]["targets"][j]["scaleY"], CultureInfo.InvariantCulture.NumberFormat);

				target.positionX = float.Parse(jsonNode["packages"][i]["targets"][j]["positionX"], CultureInfo.InvariantCulture.NumberFormat);
				target.positionY = float.Parse(jsonNode["packages"][i]["targets"][j]["positionY"], CultureInfo.InvariantCulture.NumberFormat);
				target.positionZ = float.Parse(jsonNode["packages"][i]["targets"][j]["positionZ"], CultureInfo.InvariantCulture.NumberFormat);
				
				package.targetList.Add(target);
			}

			// check downloaded packages
			if(IsInsideFolder(downloadPath, package.packageName) && Directory.Exists(downloadPath + "/" + package.packageName)) {
				package.isDownloaded = true;
				// An existing folder counts as downloaded without its contents being checked;
				// LoadDataSet reports a missing dataset file as a failed load.
				LoadDataSet(package);
			} else {
				// Counted so the preloader fades in only when something is missing, and so the
				// progress text has a total.
				packagesToDownload++;
			}
		}

		// Runs after the whole list is built, so folders of all listed packages are kept,
		// including those whose download is pending.
		removeUnusedPackages();

		// When every package is already on disk, the loaded count has reached the total before
		// this line. generateGameObjects is then already running, and this loop skips every
		// package.
		StartCoroutine(downloadMissingPackages());

		// With no packages listed none reports, so the game objects are generated here.
		if (packagesToLoad == 0) {
			StartCoroutine(generateGameObjects());
		}
	}

	/// <summary>
	/// Recursively deletes every subfolder of the content folder whose name matches no package in
	/// the current list. Only directories are listed, so packages.json stays. With an empty list
	/// every package folder goes.
	/// </summary>
	private void removeUnusedPackages() {
		
		DirectoryInfo directoryInfo = new DirectoryInfo(downloadPath);
		DirectoryInfo[] subDirectories = directoryInfo.GetDirectories();
		
		foreach(DirectoryInfo dir in subDirectories) {
			
			bool shouldBeDeleted = true;

			foreach (PackageModel package in packageList) {
				// The name comparison is exact and case-sensitive.
				if(package.packageName == dir.Name) {
					shouldBeDeleted = false;
				}
			}

			if(shouldBeDeleted) {
				dir.Delete(true);
			}

		}

	}

	/**
	 * @description Download missing UnityPackages from server
	 */
	private IEnumerator downloadMissingPackages()
	{

		// play preloader animation
		if (packagesToDownload > 0) {
			// Fades in only when at least one download is pending; FadeOutStart plays at the end
			// of generateGameObjects either way.
			preloader.Play ("FadeInStart");
		}

		foreach (PackageModel package in packageList) {

			// if downloaded nothing to do
			if(package.isDownloaded) {
				continue;
			}

			// package name and archive path must resolve inside the content folder
			if(!IsInsideFolder(downloadPath, package.packageName) || !IsInsideFolder(downloadPath, package.packagePath)) {
				// A rejected package still reports with no dataset, so the loaded count can reach
				// the total.
				setBehavioursToTargetModels(null, package);
				Debug.LogError ("Invalid package location: " + package.packageName + " / " + package.packagePath);
				continue;
			}

			// Download the UnityPackage from the content server
			string downloadUrl = baseUrl + "download/" + package.packagePath;
			// The archive path is appended to baseUrl unchanged, and the same path names the
			// archive file saved under the content folder.
			Debug.Log ("Start downloading UnityPackage from URL: " + downloadUrl);
			WWW www = new WWW (downloadUrl);

			// show loader progress
			while (!www.isDone) {
				// Polls once per frame to update the progress text; e.g. a progress of 0.437 shows
				// 43%, since the cast truncates.
				float progressFloat = www.progress * 100f;
				int progress = (int) progressFloat;
				preloaderText.text = "Daten werden geladen...\nPaket "+(packagesDownloaded+1) + " / " + packagesToDownload  + "\n" + progress.ToString () + "%";
				Debug.Log ("Downloaded " + progress.ToString () + "%...");
				yield return null;
			}

			// if download succeeds - import
			if(www.error == null) {
				// Only successful downloads advance this count, so after a failure the next
				// package shows the same number.
				packagesDownloaded++;

				// save archive file
				string fullPath = downloadPath + "/" + package.packagePath;
				File.WriteAllBytes(fullPath, www.bytes);
				// The request is released once its bytes are written, before extraction.
				www.Dispose();
				www = null;

				Debug.Log ("Downloading from UnityPackage finished.");

				// prepare folder and unzip to uuid folder
				Directory.CreateDirectory(downloadPath + "/" + package.packageName);

				// extract archive file to package directory
				using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(downloadPath + "/" + package.packagePath)) {
					// Each entry name is resolved against the package folder, and entries that
					// would land outside it are skipped instead of extracted.
					foreach(Ionic.Zip.ZipEntry e in zipFile) {
						if(!IsInsideFolder(downloadPath + "/" + package.packageName, e.FileName)) {
							Debug.LogWarning("Skipping archive entry outside package folder: " + e.FileName);
							continue;
						}
						// Existing files are overwritten, so a new download replaces older content
						// in place.
						e.Extract(downloadPath + "/" + package.packageName, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
					}
				}

				// delete the zip archive file 
				File.Delete(downloadPath + "/" + package.packagePath);

				// load the datasets and active them
				LoadDataSet(package);
			}
			else {
				// A failed download also counts as loaded with no dataset, so generation still
				// runs for the other packages.
				setBehavioursToTargetModels(null, package);
				Debug.LogError ("Downloading UnityPackage failed: " + www.error);
				www.Dispose();
			}

		}

	}

	/// <summary>
	/// Resolves relativePath against baseFolder and reports whether the result stays inside it.
	/// With base /data/content, "pkg/a.xml" passes and "../x" resolves to /data/x and fails. Null
	/// or empty paths fail.
	/// </summary>
	private static bool IsInsideFolder(string baseFolder, string relativePath)
	{
		if (string.IsNullOrEmpty(relativePath)) {
			return false;
		}
		// The trailing separator makes the prefix test match whole folder names, so a sibling such
		// as /data/content2 does not count as inside /data/content.
		string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
		// An absolute relativePath replaces the base in Path.Combine, so it passes only if it
		// already points inside; the comparison is case-sensitive.
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}

	/// <summary>
	/// Loads the dataset expected at &lt;package&gt;/&lt;package&gt;.xml inside the content folder
	/// and activates it in the image tracker. Whether or not that succeeds, the package is then
	/// reported to setBehavioursToTargetModels.
	/// </summary>
	private void LoadDataSet(PackageModel package)
	{

		bool loadFailed = false;

		// Checking the file first means no dataset is created when it is missing.
		if (!DataSet.Exists(downloadPath + "/" + package.packageName + "/" + package.packageName + ".xml", DataSet.StorageType.STORAGE_ABSOLUTE))
		{
			Debug.LogError("Data set " + downloadPath + "/" + package.packageName + "/" + package.packageName + ".xml does not exist.");
			loadFailed = true;
		}

		ImageTracker imageTracker = null;
		DataSet dataSet = null;
	
		if(!loadFailed) {
			imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			dataSet = imageTracker.CreateDataSet();
		}

		// dataSet is non-null whenever loadFailed is still false here, and the short-circuit keeps
		// Load from running otherwise.
		if (!loadFailed && !dataSet.Load(downloadPath + "/" + package.packageName + "/" + package.packageName + ".xml", DataSet.StorageType.STORAGE_ABSOLUTE))
		{
			Debug.LogError("Failed to load data set " + downloadPath + "/" + package.packageName + "/" + package.packageName + ".xml.");
			loadFailed = true;
		}

		if (!loadFailed)
		{
			imageTracker.ActivateDataSet(dataSet);
		}
		else {
			Debug.LogWarning("Failed activating the data set: " + package.packageName);
		}

		setBehavioursToTargetModels(dataSet, package);
	}

	/// <summary>
	/// Links each target to the scene trackable whose name equals its targetName, looking only at
	/// trackables in the given dataset. It then counts the package as loaded and starts
	/// generateGameObjects when the count reaches packagesToLoad.
	/// </summary>
	private void setBehavioursToTargetModels(DataSet dataSet, PackageModel package) {

		if(dataSet != null) {

			IEnumerable<TrackableBehaviour> trackableBehaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
			foreach(TrackableBehaviour trackableBehaviour in trackableBehaviours){
				// Looking only at this dataset keeps a same-named target of another package from
				// being linked here.
				if (dataSet.Contains(trackableBehaviour.Trackable)) {
					foreach(TargetModel target in package.targetList) {
						if(target.targetName == trackableBehaviour.TrackableName) {
							target.trackableBehaviour = trackableBehaviour;
						}
					}
				}
			}

		}

		// generate gameobjects after all packages are load
		packagesLoaded++;
		// The last package to report starts generation, whatever order the downloads finish in;
		// with three packages it is the third call.
		if (packagesLoaded == packagesToLoad) {
			StartCoroutine(generateGameObjects());
		}
		
	}

	/// <summary>
	/// For each target with a linked trackable, this renames and tags the trackable's object and
	/// adds a plane child set up by targetType. It also adds a TrackableEventHandler and positions
	/// the plane; targets without a trackable are skipped. Finally it fades the preloader out and
	/// clears the busy flag.
	/// </summary>
	private IEnumerator generateGameObjects() {

		// generate Movie Plane
		foreach (PackageModel package in packageList) {

			foreach (TargetModel target in package.targetList) {

				if(target.trackableBehaviour == null) {
					continue;
				}

				GameObject go = target.trackableBehaviour.gameObject;
				ImageTargetBehaviour behaviour = (ImageTargetBehaviour) target.trackableBehaviour;

				go.name = behaviour.TrackableName;
				go.tag = "TrackerGameObject";
				var size = behaviour.GetSize();
				float aspectRatio =  size.y / size.x;

				GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);

				plane.transform.parent = target.trackableBehaviour.transform;

				// Types other than Movie and Image still get a positioned plane, but with no video
				// component.
				switch (target.targetType)
				{
				case "Movie":
					plane.name = target.targetName + "_Movie";
					
					VideoPlaybackBehaviour dynamicVideoPlaybackBehaviour = plane.AddComponent<VideoPlaybackBehaviour>();
					dynamicVideoPlaybackBehaviour.KeepAspectRatio = false;
					dynamicVideoPlaybackBehaviour.m_path = downloadPath + "/" + package.packageName + "/media/" + target.targetPath;
					
					// A Unity plane primitive is 10 units wide, so the 0.1 factor makes scaleX 2
					// give a plane 2 units wide in the target's local space.
					plane.transform.localScale = new Vector3 (0.1f*target.scaleX, 0.1f, 0.1f*target.scaleY);
					break;
				case "Image":
					plane.name = "Link";

					VideoPlaybackBehaviour videoPlaybackBehaviour = plane.AddComponent<VideoPlaybackBehaviour>();
					videoPlaybackBehaviour.KeepAspectRatio = false;
					// The link is stored as the player's path, and the image itself is read below
					// from the package's media folder.
					videoPlaybackBehaviour.m_path = target.targetLink;
					
					// Start a download of the given URL
					WWW www = new WWW ("file://" + downloadPath + "/" + package.packageName + "/media/" + target.targetPath);
					
					// Wait until the download is done
					yield return www;
					
					// assign texture
					plane.renderer.material.mainTexture = new Texture2D (512, 512, TextureFormat.PVRTC_RGBA4, false);
					www.LoadImageIntoTexture ((Texture2D) (plane.renderer.material.mainTexture));	
					
					// Negative X and Z scales flip the image plane on both axes, unlike the movie
					// plane, using the same 0.1 factor.
					plane.transform.localScale = new Vector3 (-0.1f*target.scaleX,  0.1f, -0.1f*target.scaleY);
					break;
				}

				// The handler's Start registers it with this trackable and hides the new plane
				// until the target is found.
				TrackableEventHandler eventHandler = go.AddComponent<TrackableEventHandler>();
				// X and Z are scaled by 0.01 but Y by 0.05; e.g. positionY 10 lifts the plane 0.5
				// units above the target.
				plane.transform.localPosition = new Vector3(target.positionX*0.01f, target.positionY*0.05f, target.positionZ*0.01f);
				plane.transform.localRotation = Quaternion.identity;

				// activate movie plane
				plane.active = true;
				target.trackableBehaviour.gameObject.active = true;
			
			}
			
		}

		// Plays even when no download faded the preloader in.
		preloader.Play ("FadeOutStart");

		// Lets the next resume start a new refresh.
		isDownloading = false;
	}

}
}
