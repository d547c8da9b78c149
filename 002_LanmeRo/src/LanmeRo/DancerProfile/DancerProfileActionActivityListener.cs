using UnityEngine;
using LanmeRo.Carousel;

namespace LanmeRo.DancerProfile
{
	/// <summary>
	/// An IActionActivityListener implemented to listen action activites from the carousel specific to dancer profile
	/// </summary>
	public class DancerProfileActionActivityListener : IActionActivityListener
	{
		/// <summary>
		/// Holds no state; every action in the carousel gets its own instance.
		/// </summary>
		public DancerProfileActionActivityListener()
		{
		}

		/// <summary>
		/// Implements IActionActivityListener.OnFocus
		/// </summary>
		public void OnFocus()
		{
		}

		/// <summary>
		/// Implements IActionActivityListener.TriggerOnFocusActivity
		/// </summary>
		public void TriggerOnFocusActivity()
		{
		}

		/// <summary>
		/// Implements IActionActivityListener.OnValidationTriggered
		/// </summary>
		public void OnValidationTriggered()
		{
			// Confirming any dancer profile action saves the whole profile, whichever item is
			// focused.
			DancerProfileManager.Instance.SaveAndContinue();
		}
	}
}
