/*
 * Holds one category read from JSON; the private setters leave CreateFromJSON as the only way to
 * fill one.
 */
using LightJSON;
using UnityEngine;

namespace LanmeRo.JDTV
{
	public class CategoryModel
	{
		public string Id { get; private set; }

		public string Label { get; private set; }

		public string LogoUrl { get; private set; }

		public string EmptyText { get; private set; }

		// Builds a category from a Json object
		public static CategoryModel CreateFromJSON(JSON json, int index)
		{
			var category = new CategoryModel();
			// The Id comes from the caller's index, not from the JSON; missing fields become empty
			// strings.
			category.Id = index.ToString();
			category.Label = json.GetFieldAsString("title", string.Empty);
			category.LogoUrl = json.GetFieldAsString("logoUrl", string.Empty);
			category.EmptyText = json.GetFieldAsString("noItemsMsg", string.Empty);
			return category;
		}
	}
}
