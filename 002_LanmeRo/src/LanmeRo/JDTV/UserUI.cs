/*
 * Binds a UserModel to one of two alternative avatar layouts and points each image's
 * ImageLoaderComponent at the matching URL.
 */
using UnityEngine;
using UnityEngine.UI;
using LanmeRo.Graphics;

namespace LanmeRo.JDTV
{
    public class UserUI : MonoBehaviour
    {
        public UserModel User;
        public GameObject AvatarSkinGameObject;
        public GameObject SimpleAvatarGameObject;
        public Text Name;
        public RawImage Avatar;
        public RawImage Skin;
        public RawImage FlagAvatar;
        public RawImage SimpleAvatar;
        public RawImage SimpleFlag;

        public void Refresh()
        {
            Name.text = User.Name;
            
            // A non-empty SkinUrl selects the layout with avatar, skin and flag; a null or empty
            // one selects the simple avatar-and-flag layout.
            if (!string.IsNullOrEmpty(User.SkinUrl))
            {
                // Each branch shows its own layout and hides the other.
                AvatarSkinGameObject.SetActive(true);
                SimpleAvatarGameObject.SetActive(false);
                // Each RawImage must carry an ImageLoaderComponent, and setting its ImageUrl hands
                // the loading to that component.
                Avatar.GetComponent<ImageLoaderComponent>().ImageUrl = User.AvatarUrl;
                Skin.GetComponent<ImageLoaderComponent>().ImageUrl = User.SkinUrl;
                FlagAvatar.GetComponent<ImageLoaderComponent>().ImageUrl = User.FlagUrl;
            }
            else
            {
                // This layout ignores the skin URL.
                SimpleAvatarGameObject.SetActive(true);
                AvatarSkinGameObject.SetActive(false);
                SimpleAvatar.GetComponent<ImageLoaderComponent>().ImageUrl = User.AvatarUrl;
                SimpleFlag.GetComponent<ImageLoaderComponent>().ImageUrl = User.FlagUrl;
            }
        }
    }
}
