/*
 * Picks the loading coroutine for a resource type: textures get the JPG/PNG image loader whatever
 * the URI, and any other type yields null.
 */
namespace LanmeRo.Resources
{
	public class LoadingCoroutineFactory
	{
		public ILoadingCoroutine NewLoadingCoroutineFromType(Resource.EType type, string uri)
		{
			switch (type)
			{
				case Resource.EType.Texture:
					return NewImageLoadingCoroutineFromURI(uri);
			}

			return null;
		}

		private ILoadingCoroutine NewImageLoadingCoroutineFromURI(string uri)
		{
			return new ImageLoadingCoroutine_JPGPNG();
		}
	}
}
