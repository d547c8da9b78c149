using UnityEngine;
using System.Collections.Generic;
using LanmeRo.Graphics;
using UnityEngine.UI;

namespace LanmeRo.Photo
{
    public class PropsCarousel : MonoBehaviour
    {
        public delegate void ThumbnailClickedHandler(int idVignette);
        public static ThumbnailClickedHandler OnThumbnailClick;

        [SerializeField] public GameObject VignettePrefab;

        void Start()
        {
            if (VignettePrefab == null)
                Debug.LogError("VignettePrefab wasn't set.");
        }

        public void InstantiateVignettes(List<string> propsPaths)
        {
            foreach(string propsPath in propsPaths)
            {
                GameObject thumbnail = Instantiate(VignettePrefab);
                thumbnail.transform.SetParent(transform, false);

                thumbnail.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // The sibling index is read when the click happens, not captured when the
                    // thumbnail is created, so it follows any reordering of the children.
                    VignetteClick(thumbnail.transform.GetSiblingIndex());
                });

                string url = "local://" + propsPath;
                thumbnail.GetComponentInChildren<ImageLoaderComponent>().ImageUrl = url;
            }
        }

        public void VignetteClick(int idVignette)
        {
            if (OnThumbnailClick != null)
            {
                OnThumbnailClick(idVignette);
            }
        }
    }
}
