using UnityEngine;
using UnityEngine.UI;
using LanmeRo.Resources;

namespace LanmeRo.Graphics
{
	[RequireComponent(typeof(RawImage))]
	public class ImageLoaderComponent : MonoBehaviour
	{
		public enum ScalingType
		{
			Fit,        //!< Positive fit and center (fit inside component without cropping);
			Crop,       //!< Proportional fit but cropped
			Stretch,    //!< Direct fit to texture
		};

		[SerializeField]
		public ScalingType scalingType = ScalingType.Fit;

		private string _imageUrl = null;
		/// <summary>
		/// The setter unloads the old image before storing the new URL. While disabled it only
		/// stores the URL, and OnEnable loads it later.
		/// </summary>
		public string ImageUrl 
		{ 
			get { return _imageUrl; }
			set 
			{
				if (this.isActiveAndEnabled) 
				{
					UnloadImage();
				}
				_imageUrl = value;
				if (this.isActiveAndEnabled) 
				{
					LoadImage();
				}
			} 
		}

		// Use this for any setup
		public void Awake()
		{
			_imageComponent = GetComponent<RawImage>();
			// The initial offsets are kept so each Fit pass starts from the original layout and
			// margins don't add up.
			_initialOffsetMin = _imageComponent.rectTransform.offsetMin;
			_initialOffsetMax = _imageComponent.rectTransform.offsetMax;

			if (loadingFeedback != null)
			{
				_loadingFeedbackAnimator = loadingFeedback.GetComponent<Animator>();
			}
		}

		// Called when object is reactivated
		public void OnEnable()
		{
			LoadImage();
		}

		// Called when object is deactivated
		public void OnDisable()
		{
			UnloadImage();
		}

		private void LoadImage()
		{
			// Do nothing if url is invalid
			if (string.IsNullOrEmpty(_imageUrl))
			{
				return;
			}

			// Activate loading feedback.
			if (loadingFeedback)
			{
				loadingFeedback.SetActive(true);
			}
			
			if (_loadingFeedbackAnimator)
			{
				_loadingFeedbackAnimator.Play("LoadingFeedback_On");
			}
			
			// Get and load image
			_textureResource = LanmeRo.Resources.Manager.Get().NewResource(_imageUrl, Resource.EType.Texture, false);
			LanmeRo.Resources.Manager.Get().LoadResource(_textureResource, OnImageLoadedCb);
		}

		private void UnloadImage()
		{
			if (_textureResource != null)
			{
				// The callback is detached before the resource is released, so a load that
				// finishes late does not reach this component.
				LanmeRo.Resources.Manager.Get().UnloadResource(_textureResource, OnImageLoadedCb);
				LanmeRo.Resources.Manager.Get().ReleaseResource(_textureResource);
				_textureResource = null;
				_receivedTexture = null;

				if (_imageComponent != null)
				{
					// The placeholder is restored only when a resource was held; with no
					// placeholder the texture becomes null.
					_imageComponent.texture = placeholderTexture != null ? placeholderTexture : null;
				}
			}
		}

		/// <summary>
		/// The loading feedback hides even when the resource has no Unity asset.
		/// </summary>
		private void OnImageLoadedCb(Resource loadedResource)
		{
			if (loadingFeedback)
			{
				loadingFeedback.SetActive(false);
			}
			
			if (_textureResource == null)
			{
				Debug.LogError("OnImageLoadedCb received after unload!");
			}
			
			if (loadedResource.UnityResource == null)
			{
				return;
			}
			
			_receivedTexture = loadedResource.UnityResource as Texture2D;
			Update();
		}
		
		/// <summary>
		/// Each frame applies a pending texture only once the rect has a width, which happens after
		/// the first layout pass; _receivedTexture is cleared so the texture is applied once.
		/// </summary>
		public void Update()
		{
			if (_receivedTexture != null)
			{
				// update the actual image to fit the component ratio.
				// it is ensured that some effective work will be done once during the first update,
				// when the component dimensions are ready (after a frame as UI component!)
				if (_imageComponent.rectTransform.rect.width > 0.01)
				{
					// stop updates and update the effective texture
					Texture2D realtexture = _receivedTexture;
					_receivedTexture = null;
					
					// setup the texture wrap mode
					realtexture.wrapMode = TextureWrapMode.Clamp;

					if (_imageComponent != null)
					{
						_imageComponent.texture =  realtexture;
						
						// now compute the ratio fit
						FitRawImageToRatio(realtexture);
					}
				}
			}
		}

		/// <summary>
		/// Stretch uses the full UV range. Fit on a non-square texture shrinks the rect with
		/// offsets. Crop, and Fit on a square texture, adjust the UVs around the centre.
		/// </summary>
		private void FitRawImageToRatio(Texture2D texture)
		{
			float imageRatio = (float)(texture.width) / texture.height;
			
			// stretch should be the simplest distortion
			if (scalingType == ScalingType.Stretch)
			{
				_imageComponent.uvRect = new Rect(0, 0, 1, 1);
				return;
			}
			
			// don't miss the original constraint
			// reset to initial anchors before proceeding
			_imageComponent.rectTransform.offsetMin = _initialOffsetMin;
			_imageComponent.rectTransform.offsetMax = _initialOffsetMax;
			
			// Use full pixel crop instead of UV if for fit and not square because it causes some scaling and interpolation problem.
			if ((scalingType == ScalingType.Fit) && (texture.width != texture.height))
			{
				Rect coordinates = _imageComponent.rectTransform.rect;
				float componentRatio = coordinates.width / coordinates.height;
				
				// same ratio: do nothing
				if (imageRatio == componentRatio)
				{
					return;
				}
				
				// compute ratio
				bool horizontalFit = (imageRatio > componentRatio);
				if (horizontalFit)
				{
					float newHeight = coordinates.width / imageRatio;
					// Margin example: a 200x200 rect with an image ratio of 2 gives newHeight 100,
					// so 50 is trimmed from the top and from the bottom.
					int margin = (int)((coordinates.height - newHeight) / 2.0f);
					_imageComponent.rectTransform.offsetMin = new Vector2(_imageComponent.rectTransform.offsetMin.x, _imageComponent.rectTransform.offsetMin.y + margin);
					_imageComponent.rectTransform.offsetMax = new Vector2(_imageComponent.rectTransform.offsetMax.x, _imageComponent.rectTransform.offsetMax.y - margin);
				}
				else
				{
					float newWidth = coordinates.height * imageRatio;
					int margin = (int)((coordinates.width - newWidth) / 2.0f);
					_imageComponent.rectTransform.offsetMin = new Vector2(_imageComponent.rectTransform.offsetMin.x + margin, _imageComponent.rectTransform.offsetMin.y);
					_imageComponent.rectTransform.offsetMax = new Vector2(_imageComponent.rectTransform.offsetMax.x - margin, _imageComponent.rectTransform.offsetMax.y);
				}
			}
			else
			// scale some UVs
			{
				Rect coordinates = _imageComponent.rectTransform.rect;
				Rect uvrect = _imageComponent.uvRect;
				float componentRatio = coordinates.width / coordinates.height;
				
				// do we need to fit horizontaly?
				bool horizontalFit = imageRatio <= componentRatio;
				// fit is the revert
				if (scalingType == ScalingType.Fit)
				{
					horizontalFit = !horizontalFit;
				}
				
				// scale the UVs
				if (horizontalFit) 
				{
					uvrect.width = 1;
					uvrect.x = 0;
					// Example: imageRatio 1 with componentRatio 2 gives a height of 0.5 centred at
					// y 0.25.
					uvrect.height = imageRatio/componentRatio;
					uvrect.y = (1 - uvrect.height) * 0.5f;
				} else {
					uvrect.width = componentRatio/imageRatio;
					uvrect.x = (1 - uvrect.width) * 0.5f;
					uvrect.height = 1;
					uvrect.y = 0;
				}
				_imageComponent.uvRect = uvrect;
			}
		}
		
		public GameObject loadingFeedback;
		public Texture2D placeholderTexture;		
		private Animator _loadingFeedbackAnimator;
		private RawImage _imageComponent;
		private Resource _textureResource;
		private Texture2D _receivedTexture;
		private Vector2 _initialOffsetMin;
		private Vector2 _initialOffsetMax;
	}
}
