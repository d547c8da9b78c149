/*
 * Copies a JDTV model's artist, track name, description and video date into whichever Text fields
 * are assigned, skipping unassigned ones; the date is shown as a localized difference.
 */
using UnityEngine;
using UnityEngine.UI;
using LanmeRo.Misc;

namespace LanmeRo.JDTV
{
	public class DetailsContentUI : MonoBehaviour
	{
		public JDTVModel JdtvModel; // The data model
		public Text TrackName;
		public Text Artist;
		public Text Description;
		public Text VideoDate;

		// Update informations
		public void Refresh()
		{
			if (Artist != null)
			{
				Artist.text = JdtvModel.Artist;
			}

			if (TrackName != null)
			{
				TrackName.text = JdtvModel.TrackName;
			}

			if (Description != null)
			{
				Description.text = JdtvModel.OfficialInfo.Description;
			}
			
			if (VideoDate != null)
			{
				VideoDate.text = StringProcessor.getLocalizedDateDifference(JdtvModel.VideoDate);
			}
		}
	}
}
