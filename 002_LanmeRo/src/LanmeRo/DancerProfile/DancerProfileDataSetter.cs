/*
 * Keeps a profile card's name, avatar, skin and flag in step with DancerProfileManager. Start
 * fills the card from the manager's edition info, taking only the flag from its dancer info, then
 * subscribes to the manager's change and refresh events. OnDestroy removes those same handlers.
 * Each image update sets ImageUrl on the ImageLoaderComponent of its target object. Every frame,
 * Update makes either the avatar or the skin-and-flag group pulse, depending on the current
 * edition state.
 */
using UnityEngine;
using UnityEngine.UI;
using LanmeRo.Graphics;

namespace LanmeRo.DancerProfile
{
	/// <summary>
	/// A MonoBehaviour that update his text and image as soon as a player name or his avatar changed
	/// </summary>
	public class DancerProfileDataSetter : MonoBehaviour
	{
		public Text PlayerNameTextbox;
		public GameObject PlayerAvatar;
		public GameObject PlayerSkin;
		public GameObject PlayerFlag;
		public GameObject SkinAndFlag;
		public GameObject RefreshFeedback;
		public bool RefreshOnStart;

		private Animator _animAvatar;
		private Animator _animSkinAndFlag;
		/// <summary>
		/// Hashed once and shared by all instances, so Update passes an int each frame rather than
		/// the parameter name.
		/// </summary>
		private static int _isPulsingHash = Animator.StringToHash("IsPulsing");

		/// <summary>
		/// Implements MonoBehaviour.Start
		/// </summary>
		private void Start()
		{
			UpdateName(DancerProfileManager.Instance.EditionInfo.PlayerName);
			UpdateFlag(CountryDatabase.GetFlagUri(DancerProfileManager.Instance.DancerInfo.CountryId));
			// getImageURI falls back to the type's default when the id is not in the database: the
			// avatar loading image for avatars, an empty string for skins.
			UpdateAvatar(CustomizableItemDatabase.Instance.getImageURI(CustomizableItem.CustomizableItemType.Avatar, DancerProfileManager.Instance.EditionInfo.AvatarId));
			UpdateSkin(CustomizableItemDatabase.Instance.getImageURI(CustomizableItem.CustomizableItemType.Skin, DancerProfileManager.Instance.EditionInfo.SkinId));

			DancerProfileManager.Instance.OnPlayerNameChanged += UpdateName;
			DancerProfileManager.Instance.OnPlayerAvatarChanged += UpdateAvatar;
			DancerProfileManager.Instance.OnPlayerSkinChanged += UpdateSkin;
			DancerProfileManager.Instance.OnPlayerFlagChanged += UpdateFlag;
			DancerProfileManager.Instance.OnRefreshStarted += OnRefreshStarted;
			DancerProfileManager.Instance.OnRefreshFinished += OnRefreshFinished;

			_animAvatar = PlayerAvatar.GetComponent<Animator>();
			_animSkinAndFlag = SkinAndFlag.GetComponent<Animator>();

			// Subscriptions are made first, so refresh events raised by this call can reach the
			// handlers above.
			if (RefreshOnStart)
			{
				DancerProfileManager.Instance.RefreshProfileData();
			}
		}

		/// <summary>
		/// Implements MonoBehaviour.Update
		/// </summary>
		private void Update()
		{
			// GetComponent returns null when the object has no Animator, so each pulse flag is set
			// only where one exists.
			if (_animAvatar != null)
			{
				_animAvatar.SetBool(_isPulsingHash, DancerProfileManager.Instance.CurrentEditionState == DancerProfileManager.EditionState.Avatar);
			}
			if (_animSkinAndFlag != null)
			{
				_animSkinAndFlag.SetBool(_isPulsingHash, DancerProfileManager.Instance.CurrentEditionState == DancerProfileManager.EditionState.Skin);
			}
		}

		private void UpdateName(string newName)
		{
			PlayerNameTextbox.text = newName;
		}

		private void UpdateAvatar(string newAvatarUri)
		{
			PlayerAvatar.GetComponent<ImageLoaderComponent>().ImageUrl = newAvatarUri;
		}

		private void UpdateSkin(string newSkinUri)
		{
			PlayerSkin.GetComponent<ImageLoaderComponent>().ImageUrl = newSkinUri;
		}

		private void UpdateFlag(string newFlagUri)
		{
			PlayerFlag.GetComponent<ImageLoaderComponent>().ImageUrl = newFlagUri;
		}

		private void OnRefreshStarted()
		{
			PlayerNameTextbox.gameObject.SetActive(false);
			PlayerAvatar.SetActive(false);
			SkinAndFlag.SetActive(false);

			// RefreshFeedback is optional; the other objects are used without a null check.
			if (RefreshFeedback != null)
			{
				RefreshFeedback.SetActive(true);
			}
		}

		private void OnRefreshFinished()
		{
			PlayerNameTextbox.gameObject.SetActive(true);
			PlayerAvatar.SetActive(true);
			SkinAndFlag.SetActive(true);

			if (RefreshFeedback != null)
			{
				RefreshFeedback.SetActive(false);
			}
		}

		/// <summary>
		/// The manager is a singleton that outlives this component, so the handlers must be removed
		/// here.
		/// </summary>
		private void OnDestroy()
		{
			DancerProfileManager.Instance.OnPlayerNameChanged -= UpdateName;
			DancerProfileManager.Instance.OnPlayerAvatarChanged -= UpdateAvatar;
			DancerProfileManager.Instance.OnPlayerSkinChanged -= UpdateSkin;
			DancerProfileManager.Instance.OnPlayerFlagChanged -= UpdateFlag;
			DancerProfileManager.Instance.OnRefreshStarted -= OnRefreshStarted;
			DancerProfileManager.Instance.OnRefreshFinished -= OnRefreshFinished;
		}
	}
}
