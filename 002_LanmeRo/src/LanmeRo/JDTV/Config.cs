using UnityEngine;

namespace LanmeRo.JDTV
{
	public class Config
	{
		// URLs
		public const string CATEGORIES_URL = "http://203.0.113.10/jdtv/categories.php"; // Webservice's URL of the JDTV categories.
		public const string MODEL_LIST_URL = "http://203.0.113.10/jdtv/service.php"; // Webservice's URL of the JDTV model list.

		// Limits
		public static float[] SCROLL_THRESHOLD_BEFORE_NEW_REQUEST = new float[] { 0.7f, 0.3f }; // The scroll percentage at which we start to check what to do; index 0 = at the top, index 1 = at the bottom

		/// <summary>
		/// When the list passes this count, items that are no longer needed are cleaned up.
		/// </summary>
		public const int MAX_JDTV_ITEM_BEFORE_CLEAN = 15; // This value tells when to check the overflow item in the list. We need to clean the useless object when we pass a treshold

		/// <summary>
		/// Pull distance that forces the list to refresh.
		/// </summary>
		public const float ELASTIC_STRETCH_THRESHOLD_TO_FORCE_REFRESH = 150.0f; // The distance we want to stretch to force a refresh of the list

		/// <summary>
		/// Stretches below this many pixels are not treated as scrolling.
		/// </summary>
		public const float ELASTIC_STRETCH_THRESHOLD_TO_IGNORE_SCROLL_MOVING = 10; // This value (in pixel) tells if we ignore the scroll movement in the ScrollRect

		public const int NB_MODELS_FROM_CACHE_PER_REQUEST = 5; // The number of model we want to take from the cache when the user scrolls to the bottom of the list

		public const int MAX_MODELS_IN_CACHE = 500; // The maximum number of models we can store in cache
	}
}
