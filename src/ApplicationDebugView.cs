/*
 * Draws one "Start Application" button through OnGUI while the state is IDLE, and dispatches a
 * local signal when it is pressed so a mediator can forward it. The setters only store values, and
 * only the state affects drawing.
 */
using UnityEngine;
using strange.extensions.mediation.impl;
using strange.extensions.command.impl;
using strange.extensions.signal.impl;
using strange.extensions.context.api;

namespace de.ixvabex.mobile.application
{
	public class ApplicationDebugView : View
	{
		private ScreenState state;
		private int level, lives, score;

		internal enum ScreenState
		{
			IDLE,
			START_LEVEL,
			END_GAME,
			LEVEL_IN_PROGRESS
		}

		[Inject]
		public IScreenUtil screenUtil{get;set;}

		internal Signal startApplicationSignal = new Signal();


		protected void OnGUI()
		{
			// The state field starts as IDLE, the enum's first value, so the button shows until
			// SetState changes it.
			if (state != ScreenState.IDLE)
			{
				return;
			}
			if (GUI.Button(screenUtil.GetScreenRect(0.4f, 0.45f, 0.2f, 0.1f), "Start Application"))
			{
				startApplicationSignal.Dispatch();
			}
		}

		internal void SetState(ScreenState state)
		{
			this.state = state;
		}

		internal void SetScore(int score)
		{
			this.score = score;
		}

		internal void SetLevel(int level)
		{
			this.level = level;
		}

		internal void SetLives(int lives)
		{
			this.lives = lives;
		}

		
	}
}
