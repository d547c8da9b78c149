using UnityEngine;
using LanmeRo.Carousel;

namespace LanmeRo.DancerProfile
{
	/// <summary>
	/// An IActivityListener implemented to listen carousel item activites specific to the dancer profile screens
	/// </summary>
	public class DancerProfileItemActivityListener : IActivityListener
	{
		/// <summary>
		/// ID of the item unlocked on this item
		/// </summary>
		private int _itemId;
	
		/// <summary>
		/// Initializes a new instance of the <see cref="LanmeRo.DancerProfile.DancerProfileItemActivityListener"/> class.
		/// </summary>
		/// <param name="itemId">The ID of the customization item</param>
		public DancerProfileItemActivityListener(int itemId)
		{
			// Fixed for the listener's life; each carousel item has its own listener.
			_itemId = itemId;
		}
			
		/// <summary>
		/// Implements IActivityListener.OnFocus
		/// </summary>
		public void OnFocus()
		{
			// Focusing an item only previews its image. The choice is saved through the action
			// listener.
			DancerProfileManager.Instance.UpdateImage(_itemId);
		}

		/// <summary>
		/// Implements IActivityListener.TriggerOnFocusActivity
		/// </summary>
		public void TriggerOnFocusActivity()
		{
		}
	}
}
