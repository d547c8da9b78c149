/*
 * Lays out children vertically by JDTVLayoutElement.ItemIndex rather than by sibling order, each
 * at ItemIndex × (preferred height + padding.bottom). A child is positioned once and then skipped
 * until its Placed flag is cleared, as AddItemToTop does when renumbering; the horizontal axis is
 * left untouched.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo
{
namespace JDTV
{

public class JDTVLayoutGroup : LayoutGroup
{
	private static int VERTICAL_AXIS = 1;

	public override void CalculateLayoutInputVertical()
	{
		float min = 0;
		if (transform.childCount > 0)
		{
			RectTransform lastEntry = (RectTransform)transform.GetChild(transform.childCount - 1);
			JDTVLayoutElement element = lastEntry.GetComponent<JDTVLayoutElement>();
			float lastEntrySize = LayoutUtility.GetPreferredSize(lastEntry, VERTICAL_AXIS);
			// The content height ends at the last child's row: ItemIndex 9, a height of 600 and
			// padding of 20 give 9 × 620 + 600 = 6180.
			min = element.ItemIndex * (lastEntrySize + padding.bottom);
			min += lastEntrySize; //to take into account the element end not its start
		}
		SetLayoutInputForAxis(min, min, -1, VERTICAL_AXIS);
	}

	public override void SetLayoutVertical()
	{
		float entrySize = 0;
		for(int i = 0; i < transform.childCount; i++)
		{
			RectTransform child = (RectTransform)transform.GetChild(i);
			JDTVLayoutElement element = child.GetComponent<JDTVLayoutElement>();
			if (!element.Placed)
			{
				entrySize = LayoutUtility.GetPreferredSize(child, VERTICAL_AXIS);
				SetChildAlongAxis(child, VERTICAL_AXIS, element.ItemIndex * (entrySize + padding.bottom), entrySize);
				element.Placed = true;
			}
		}
	}

	public override void CalculateLayoutInputHorizontal()
	{

	}

	public override void SetLayoutHorizontal()
	{

	}	
}

}

}
