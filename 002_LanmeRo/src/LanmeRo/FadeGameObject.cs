/*
 * Shows and hides a GameObject, either at once or by cross-fading the alpha of every UI Graphic
 * beneath it. Fade switches IsDisplayed immediately and runs the cross-fade. It then schedules a
 * coroutine that, after the duration, deactivates the object when hiding and raises
 * OnFinishedEvent. Show cancels that pending coroutine, so a direct show or hide overrides a fade
 * in progress.
 */
using System.Collections;
using UnityEngine;

namespace LanmeRo
{
namespace MediaPlayer
{
	public class FadeGameObject : MonoBehaviour
	{
		public bool IsDisplayed;

		public delegate void OnFinished(bool show);
		public event OnFinished OnFinishedEvent;

		private Coroutine _endAnim;

		void Awake()
		{
			IsDisplayed = gameObject.activeSelf;
		}

		private void FadeChildren(float alpha, float duration)
		{
			var graphicComponents = GetComponentsInChildren<UnityEngine.UI.Graphic>();
			for (int i = 0; i < graphicComponents.Length; i++)
			{
				graphicComponents[i].CrossFadeAlpha(alpha, duration, false);
			}
		}

		public void Show(bool show)
		{
			if (_endAnim != null)
				StopCoroutine(_endAnim);
			IsDisplayed = show;
			gameObject.SetActive(show);


		}

		public void Fade(bool show, float duration)
		{
			if (IsDisplayed == show)
				return;

			IsDisplayed = show;
			if (show)
			{
				// Prepare object to be faded in
				Show(show);
				// Alpha is forced to 0 instantly before fading up, so each fade-in starts from
				// transparent.
				FadeChildren(0.0f, 0.0f);

				// Fade in
				FadeChildren(1.0f, duration);
			}
			else
			{
				if (gameObject.activeSelf)
				{
					// Fade out
					FadeChildren(1.0f, 0.0f);
					FadeChildren(0.0f, duration);
				}
			}

			_endAnim = StartCoroutine(ScheduleEndAnim(show, duration));
		}

		private IEnumerator ScheduleEndAnim(bool show, float duration)
		{
			yield return new WaitForSeconds(duration);

			if (!show)
				Show(false);

			if (OnFinishedEvent != null)
				OnFinishedEvent(show);
		}
	}
}
}
