/*
 * Binds a category tab to its CategoryModel: Refresh shows the label and starts loading the logo,
 * a click reports TabIndex to JDTVScreenController, and SetSelectedState toggles the highlight
 * through named child objects.
 */
using UnityEngine;
using UnityEngine.UI;
using LanmeRo.Graphics;

namespace LanmeRo.JDTV
{
	public class CategoryUI : MonoBehaviour
	{
		public CategoryModel Model;
		public Text TextboxLabel;
		public int TabIndex;

		public RawImage Icon;

		// Update category informations
		public void Refresh()
		{
			TextboxLabel.text = Model.Label;
			var iconImageComponent = Icon.GetComponent<ImageLoaderComponent>();
			// Setting ImageUrl makes the ImageLoaderComponent on the Icon unload any previous
			// image and, while it is active, load the new one.
			iconImageComponent.ImageUrl = Model.LogoUrl;
		}

		// Event from unity
		public void OnCategoryClicked()
		{
			JDTVScreenController.Instance.OnCategorySelected(TabIndex);
		}

		// Defines if this category tab is selected or not
		public void SetSelectedState(bool selected)
		{
			// Relies on children named BarSelection, SquareSelection and Icon; Find returns null
			// for a missing child, so renaming one makes this method throw.
			if (selected)
			{
				// Show selection indicators
				transform.Find("BarSelection").gameObject.SetActive(true);
				transform.Find("SquareSelection").gameObject.SetActive(true);
				transform.Find("SquareSelection").GetComponent<Image>().color = Color.white;

				// Recolors the icon
				var icon = transform.Find("Icon").gameObject;
				icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(icon.GetComponent<RectTransform>().anchoredPosition.x, 25);
				icon.GetComponent<RawImage>().color = new Color(0.38039f, 0.08627f, 0.34901f);
			}
			else
			{
				// Hide selection indicators
				transform.Find("BarSelection").gameObject.SetActive(false);
				transform.Find("SquareSelection").gameObject.SetActive(false);

				// Recolors the icon
				var icon = transform.Find("Icon").gameObject;
				icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(icon.GetComponent<RectTransform>().anchoredPosition.x, 0);
				icon.GetComponent<RawImage>().color = Color.white;
			}
		}
	}
}
