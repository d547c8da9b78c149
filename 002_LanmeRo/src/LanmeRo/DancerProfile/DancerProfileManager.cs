/*
 * Drives a three-step dancer card editor (name, then avatar, then skin) over a working copy of the
 * profile, and loads the customizable item database the editor depends on. EditionInfo holds the
 * pending choices while DancerInfo holds the stored profile. CurrentEditionState records which
 * step's screen is showing and decides what OnBack, SaveAndContinue and UpdateImage do. Only the
 * skin step commits: it copies EditionInfo into DancerInfo, uploads it, and on failure restores
 * both copies from a backup. RefreshProfileData re-reads the profile and pushes name, avatar, skin
 * and flag to listeners through the change events.
 */
using UnityEngine;
using LightJSON;
using static OnlineEngine;

namespace LanmeRo.DancerProfile
{
public class DancerProfileManager : MonoBehaviour {
	/// <summary>
	/// Set once the item database has been given to CustomizableItemDatabase; later Initialize
	/// calls then resolve at once without querying again.
	/// </summary>
	bool _databaseLoaded = false;
	/// <summary>
	/// Non-null only while a database query is pending, so concurrent Initialize callers share one
	/// promise.
	/// </summary>
	uPromise.Deferred _initializationDeferred = null;

	/// <summary>
	/// Assigned in Awake, so it stays null until an instance has woken, and the last instance to
	/// wake replaces any earlier one.
	/// </summary>
	public static DancerProfileManager Instance { get; private set; }

	public DancerProfileInfo DancerInfo { get; private set; }
	/// <summary>
	/// A public field rather than a property: EditionDancerInfo is a struct, so only a field lets
	/// the code below set its members in place.
	/// </summary>
	public EditionDancerInfo EditionInfo;
	public EditionState CurrentEditionState { get; private set; }
	public bool ShowOkButton = false;

	public enum EditionState
	{
		None,
		Name,
		Avatar,
		Skin,
	}

	public delegate void OnPlayerNameChangedHandler(string newName);
	public event OnPlayerNameChangedHandler OnPlayerNameChanged;

	public delegate void OnPlayerAvatarChangedHandler(string avatarURI);
	public event OnPlayerAvatarChangedHandler OnPlayerAvatarChanged;

	public delegate void OnPlayerSkinChangedHandler(string skinURI);
	public event OnPlayerSkinChangedHandler OnPlayerSkinChanged;

	public delegate void OnPlayerFlagChangedHandler(string flagUri);
	public event OnPlayerFlagChangedHandler OnPlayerFlagChanged;

	public delegate void OnRefreshStartedHandler();
	public event OnRefreshStartedHandler OnRefreshStarted;

	public delegate void OnRefreshFinishedHandler();
	public event OnRefreshFinishedHandler OnRefreshFinished;

	DancerProfileManager()
	{
		DancerInfo = new DancerProfileInfo ();
		EditionInfo = new EditionDancerInfo();
		CurrentEditionState = EditionState.None;
	}

	void Awake()
	{
		Instance = this;
	}

	public uPromise.Promise Initialize ()
	{
		// Already loaded: hand back a promise that resolves immediately.
		if (_databaseLoaded) {
			return PromiseFactory.StartNewDeferred (
				dfd => 
				{ 
					dfd.Resolve ();
				});
		}
		else if (_initializationDeferred != null)
		{
			// A query is already pending, so join it rather than start a second one.
			return _initializationDeferred.Promise;
		}

		_initializationDeferred = new uPromise.Deferred ();
		OnlineEngine.CustomizableItemDatabase.QueryCustomizableItemDatabase()
			.Then((JSON database) => {
				CustomizableItemDatabase.Instance.Setup(database);
				_databaseLoaded = true;
				_initializationDeferred.Resolve();
			})
			.Fail(() => {
				_initializationDeferred.Reject();
			})
			.Finally(() => {
				// Cleared on success and on failure alike, so a call made after a failed query
				// starts a fresh one.
				_initializationDeferred = null;
			});
		return _initializationDeferred.Promise;
	}

	public void DisplayLandingScreen()
	{
		GameObject landingScreen = UIBuilderScript.Instance.BuildLandingScreen();

		UIManagerScript.Instance.DisplayUIScreen(landingScreen, false);

		UIManagerScript.Instance.DancerCardScreenOpened = false;		
		CurrentEditionState = EditionState.None;
	}

	public void OnBack()
	{
		// Each step drops its own pending choice by copying the stored value back, then moves one
		// step back; from Name or None the statistics session closes with the no-change values
		// null, -1, -1 and the landing screen is shown.
		switch(CurrentEditionState)
		{
		case EditionState.None:
		  Statistics.CloseEditDancerCardSession(null, -1, -1);
		  DisplayLandingScreen();
		  break;

		case EditionState.Name:
		  EditionInfo.PlayerName = DancerInfo.UserNickname;
		  Statistics.CloseEditDancerCardSession(null, -1, -1);
		  DisplayLandingScreen();
		  break;

		case EditionState.Avatar:
		  EditionInfo.AvatarId = DancerInfo.AvatarId;
		  DisplayEditNameScreen();
		  break;

		case EditionState.Skin:
		  EditionInfo.SkinId = DancerInfo.SkinId;
		  DisplayEditAvatarScreen();
		  break;

		default:
		  break;
		}
	}

	public void SaveAndContinue()
	{
		// Name and Avatar only advance to the next screen; nothing is written to DancerInfo before
		// the Skin step.
		switch(CurrentEditionState)
		{
		case EditionState.Name:
		  DisplayEditAvatarScreen();
		  break;

		case EditionState.Avatar:
		  DisplayEditSkinScreen();
		  break;

		case EditionState.Skin:
		  UIManagerScript.Instance.PrepareScreenTransition();

		  // Snapshot of the stored values, used to restore them if the upload fails and to tell
		  // which fields changed for the statistics event.
		  EditionDancerInfo backupInfo = new EditionDancerInfo();
		  backupInfo.SkinId = DancerInfo.SkinId;
		  backupInfo.AvatarId = DancerInfo.AvatarId;
		  backupInfo.PlayerName = DancerInfo.UserNickname;

		  DancerInfo.SkinId = EditionInfo.SkinId;
		  DancerInfo.AvatarId = EditionInfo.AvatarId;
		  DancerInfo.UserNickname = EditionInfo.PlayerName;
		  DancerInfo.Upload()
		       .Then ( () => {
				   // On success, each field that stayed the same is logged as null or -1, as
				   // OnBack does; for example a rename alone sends the new nickname with -1 for
				   // skin and avatar.
				   GameObject validationPopup = UIBuilderScript.Instance.BuildDancerProfileValidation();
				   UIManagerScript.Instance.DisplayAppPopupScreen(validationPopup, 0.0f, false);

				   // Log the edit event
				   Statistics.CloseEditDancerCardSession(
					 backupInfo.PlayerName == DancerInfo.UserNickname ? null : DancerInfo.UserNickname,
					 backupInfo.SkinId == DancerInfo.SkinId ? -1 : DancerInfo.SkinId,
					 backupInfo.AvatarId == DancerInfo.AvatarId ? -1 : DancerInfo.AvatarId);

				   DisplayLandingScreen();
			   })
			   .Fail ( () => {
					// Restore previous values.
					DancerInfo.SkinId = backupInfo.SkinId;
					DancerInfo.AvatarId = backupInfo.AvatarId;
					DancerInfo.UserNickname = backupInfo.PlayerName;

					// EditionInfo is reset too, so the pending choices match the restored profile
					// rather than the rejected values.
					EditionInfo.SkinId = backupInfo.SkinId;
					EditionInfo.AvatarId = backupInfo.AvatarId;
					EditionInfo.PlayerName = backupInfo.PlayerName;

					// Display error popup
					GameObject errorPopup = UIBuilderScript.Instance.BuildDancerProfileErorPopup();
					UIManagerScript.Instance.DisplayAppPopupScreen(errorPopup, 0.0f, false);
			   });
		  break;

		default:
		  break;
		}
	}

	public void UpdateImage(int itemId)
	{
		// Applies a carousel pick to the pending avatar or skin according to the current step and
		// announces the new image URI; in the Name or None step the id is ignored.
		switch(CurrentEditionState)
		{
		case EditionState.Avatar:
		  EditionInfo.AvatarId = itemId;

		  if (OnPlayerAvatarChanged != null)
		  {
				OnPlayerAvatarChanged.Invoke(CustomizableItemDatabase.Instance.getImageURI(CustomizableItem.CustomizableItemType.Avatar, itemId));
		  }
		  break;

		case EditionState.Skin:
		  EditionInfo.SkinId = itemId;

		  if (OnPlayerSkinChanged != null)
		  {
				OnPlayerSkinChanged.Invoke(CustomizableItemDatabase.Instance.getImageURI(CustomizableItem.CustomizableItemType.Skin, itemId));
		  }
		  break;

		default:
		  break;
		}
	}

	public void DisplayEditNameScreen()
	{
		GameObject editNameScreen = UIBuilderScript.Instance.BuildEditNameScreen();

		UIManagerScript.Instance.DisplayUIScreen(editNameScreen, false);
		
		CurrentEditionState = EditionState.Name;
	}

	public void DisplayEditAvatarScreen()
	{
		// The avatar carousel is fetched before the screen is built; if that fails a network error
		// popup is shown and the editor falls back to the landing screen, which resets the step to
		// None.
		UIManagerScript.Instance.PrepareScreenTransition();

		OnlineEngine.Carousel.QueryCarousel("/avatars")
		  .Then((carousel) => {
				// Set before the screen is built too: the carousel's first focus already picks an
				// item, which UpdateImage applies to the current step.
				CurrentEditionState = EditionState.Avatar;
				GameObject editScreen = UIBuilderScript.Instance.BuildEditWithCarouselScreen(carousel, DancerInfo.UnlockedCustomizableItem[CustomizableItem.CustomizableItemType.Avatar], EditionInfo.AvatarId, ShowOkButton);

				UIManagerScript.Instance.DisplayUIScreen(editScreen, false);

				CurrentEditionState = EditionState.Avatar;
			 })
		  .Fail(() => {
				GameObject networkErrorPopup = UIBuilderScript.Instance.BuildNetworkErrorPopup();

				UIManagerScript.Instance.DisplayAppPopupScreen(networkErrorPopup, 3.0f, false);

				DisplayLandingScreen();
			 });
		
	}

	public void DisplayEditSkinScreen()
	{
		// Same flow as DisplayEditAvatarScreen, using the skin carousel, the unlocked skins and
		// the pending skin id.
		UIManagerScript.Instance.PrepareScreenTransition();

		OnlineEngine.Carousel.QueryCarousel("/skins")
		  .Then((carousel) => {
				// Set before the screen is built too: the carousel's first focus already picks an
				// item, which UpdateImage applies to the current step.
				CurrentEditionState = EditionState.Skin;
				GameObject editScreen = UIBuilderScript.Instance.BuildEditWithCarouselScreen(carousel, DancerInfo.UnlockedCustomizableItem[CustomizableItem.CustomizableItemType.Skin], EditionInfo.SkinId, ShowOkButton);

				UIManagerScript.Instance.DisplayUIScreen(editScreen, false);

				CurrentEditionState = EditionState.Skin;
		    })
		  .Fail(() => {
				GameObject networkErrorPopup = UIBuilderScript.Instance.BuildNetworkErrorPopup();

				UIManagerScript.Instance.DisplayAppPopupScreen(networkErrorPopup, 3.0f, false);

				DisplayLandingScreen();
				});
	}

	 public void RefreshProfileData()
    {
      // OnRefreshStarted fires before the request and OnRefreshFinished after it whatever the
      // outcome, so listeners can bracket a loading state.
      if (OnRefreshStarted != null)
      {
			OnRefreshStarted.Invoke();
      }

	  DancerInfo.Refresh(DancerProfileInfo.GateType.None)
			 .Then(() =>
				   {
					 // A successful refresh overwrites any pending edits with the stored profile.
					 EditionInfo.SkinId = DancerInfo.SkinId;
					 EditionInfo.AvatarId = DancerInfo.AvatarId;
					 EditionInfo.PlayerName = DancerInfo.UserNickname;

					 if (OnPlayerNameChanged != null)
					 {
					   OnPlayerNameChanged.Invoke(DancerInfo.UserNickname);
					 }

					 if (OnPlayerAvatarChanged != null)
					 {
						 OnPlayerAvatarChanged.Invoke(CustomizableItemDatabase.Instance.getImageURI(CustomizableItem.CustomizableItemType.Avatar, DancerInfo.AvatarId));
					 }

					 if (OnPlayerSkinChanged != null)
					 {
						 OnPlayerSkinChanged.Invoke(CustomizableItemDatabase.Instance.getImageURI(CustomizableItem.CustomizableItemType.Skin, DancerInfo.SkinId));
					 }

					 if (OnPlayerFlagChanged != null)
					 {
						OnPlayerFlagChanged.Invoke(CountryDatabase.GetFlagUri(DancerInfo.CountryId));
					 }
				   })
			  .Fail(() =>
					{
				      // On failure listeners receive empty strings and a local loading avatar
				      // instead of the previous values.
				      if (OnPlayerNameChanged != null)
					  {
						OnPlayerNameChanged.Invoke("");
					  }

					  if (OnPlayerAvatarChanged != null)
					  {
						OnPlayerAvatarChanged.Invoke("local://DancerProfile/avatar_loading");
					  }

					  if (OnPlayerSkinChanged != null)
					  {
						OnPlayerSkinChanged.Invoke("");
					  }

					  if (OnPlayerFlagChanged != null)
					  {
						OnPlayerFlagChanged.Invoke("");
					  }
				})
			  .Finally(() =>
				      {
						 if (OnRefreshFinished != null)
						 {
						   OnRefreshFinished.Invoke();
						 }
					  });
    }

  /// <summary>
  /// Being a struct, it is copied on assignment, so a copy such as backupInfo never shares state
  /// with EditionInfo.
  /// </summary>
  public struct EditionDancerInfo
  {
    public string PlayerName { get; set; }
    public int AvatarId { get; set; }
    public int SkinId { get; set; }
  };
}
}
