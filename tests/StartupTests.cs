/*
 * Tests the application's startup through its context. The constructor clears the scene, puts an
 * ApplicationRoot on a new root object and counts every dispatch of the context's
 * StartApplicationSignal. It then advances one frame and looks up the debug view, which each test
 * checks against.
 */
using System.Linq;
using de.ixvabex.mobile.application;
using strange.extensions.context.impl;
using UnityEngine;
using Xunit;

public class StartupTests
{
	private readonly GameObject root;
	private readonly ApplicationDebugView view;
	private int startSignals;

	public StartupTests()
	{
		TestScene.Reset();
		root = new GameObject("ApplicationRoot");
		// The signal is fetched from the same context the root owns, so the counter sees
		// dispatches made through that context.
		Context context = root.AddComponent<ApplicationRoot>().context;
		((StartApplicationSignal)context.Get(typeof(StartApplicationSignal))).AddListener(() => startSignals++);
		// The view is looked up only after this frame, so the lookup relies on startup having run
		// within it.
		Engine.Frame();
		// If no "ApplicationDebugView" object exists, view stays null and the tests that use it
		// fail.
		view = GameObject.Find("ApplicationDebugView")?.GetComponent<ApplicationDebugView>();
	}

	[Fact]
	public void StartPutsTheMediatedDebugViewUnderTheRoot()
	{
		Assert.Contains("ApplicationStartCommand::Execute", TestScene.log.ToString());
		Assert.Same(root.transform, view.transform.parent);
		Assert.IsType<ScreenUtil>(view.screenUtil);
		Assert.Same(view, view.GetComponent<ApplicationDebugMediator>().view);
	}

	[Fact]
	public void ClickOnTheButtonDispatchesStartApplicationSignal()
	{
		(Rect rect, string text) = Assert.Single(Engine.buttons);
		// The button takes a fifth of the width and a tenth of the height, centred. On an 800 by
		// 600 screen it sits at x 320, y 270, 160 by 60.
		Assert.Equal(("Start Application", 0.4f * Screen.width, 0.45f * Screen.height, 0.2f * Screen.width, 0.1f * Screen.height),
			(text, rect.x, rect.y, rect.width, rect.height));
		// One pixel left of the button's left edge lies outside it, so the count must stay zero.
		Engine.Click(new Vector2(rect.x - 1, rect.y));
		Assert.Equal(0, startSignals);
		Engine.Click(rect.center);
		Assert.Equal(1, startSignals);
		Assert.Contains("Running ApplicationModuleStartCommand", TestScene.log.ToString());
	}

	[Fact]
	public void NoButtonOutsideIdle()
	{
		view.SetState(ApplicationDebugView.ScreenState.LEVEL_IN_PROGRESS);
		Engine.Frame();
		Assert.Empty(Engine.buttons);
	}

	[Fact]
	public void DestroyedViewNoLongerDispatches()
	{
		// The view's own signal is dispatched after its object is destroyed, and the counter must
		// not move.
		Engine.Destroy(view.gameObject);
		view.startApplicationSignal.Dispatch();
		Assert.Equal(0, startSignals);
	}
}
