/*
 * Carries the row slot and placed flag that JDTVLayoutGroup reads to position an item.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo
{
namespace JDTV
{

public class JDTVLayoutElement : LayoutElement
{
	public int ItemIndex;
	public bool Placed;
}

}

}
