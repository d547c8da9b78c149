/*
 * Item whose isHighlighted setter stores the flag and sets highlightImage's alpha to 1 or 0 at
 * once, keeping its color; with no image assigned, only the flag changes.
 */
using UnityEngine;

namespace LanmeRo
{
namespace Misc
{
    public class AbstractHighlightItemScript : AbstractItemScript
	{
		public UnityEngine.UI.Graphic highlightImage;
		
		bool _isHighlighted;
        public bool isHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                _isHighlighted = value;

                float alpha = (_isHighlighted) ? 1.0f : 0.0f;
                if (highlightImage != null)
				{
					Color endColor = highlightImage.color;
					endColor.a = alpha;
					highlightImage.color = endColor;
				}
            }
        }
	}
}
}
