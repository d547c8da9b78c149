/*
 * Holds the colour bar and date label of one date group of thumbnails.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo.Photo
{
    public class GalleryDateBlock : MonoBehaviour
    {
        public RawImage ColorBar;
        public Text Date;
    }
}
