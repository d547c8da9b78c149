using System;
using System.Collections.Generic;
using LightJSON;
using uPromise;

namespace LanmeRo.DancerProfile
{
	/// <summary>
	/// This class represents the set of data describing the Dancer Profile, some saved on the server (name, avatar...) some stored locally (unlocked avatars...) 
	/// </summary>
	public class DancerProfileInfo
	{
		/// <summary>
		/// Returned by UserNickname when the profile has no "nickname" field.
		/// </summary>
		static string _userNicknameDefault = "OFF";
		private LightJSON.JSON _profileInfo;

		/// <summary>
		/// Name of the user
		/// </summary>
		public string UserName
		{
			get 
			{
				return _profileInfo.GetFieldAsString("name");
			}
			set
			{
				_profileInfo.SetField ("name", value);
			}
		}

		/// <summary>
		/// Nickname of the user
		/// </summary>
		public string UserNickname
		{
			get 
			{
				return _profileInfo.GetFieldAsString("nickname", _userNicknameDefault);
			}
			set
			{
				_profileInfo.SetField("nickname", value);
			}
		}

		/// <summary>
		/// Current Avatar Id
		/// </summary>
		public int AvatarId
		{
			get
			{
				// -1 means no avatar is set. SkinId and CountryId use the same sentinel.
				return (int)_profileInfo.GetFieldAsNumber("avatar", -1);
			}
			set
			{
				_profileInfo.SetField("avatar", value);
			}
		}

		/// <summary>
		/// Current Skin Id
		/// </summary>
		public int SkinId
		{ 
			get
			{
				return (int)_profileInfo.GetFieldAsNumber("skin", -1);
			}
			set
			{
				_profileInfo.SetField ("skin", value);
			}
		}

		/// <summary>
		/// Country Id 
		/// </summary>
		public int CountryId
		{ 
			get
			{
				return (int)_profileInfo.GetFieldAsNumber("country", -1);
			}
			set
			{
				_profileInfo.SetField ("country", value);
			}
		}

		/// <summary>
		/// Number of mojo earned by the user
		/// </summary>
		public int JdPoints
		{
			get
			{
				return (int)_profileInfo.GetFieldAsNumber("jdPoints", 0);
			}
			set
			{
				_profileInfo.SetField ("jdPoints", value);
			}
		}

		/// <summary>
		/// WDF Ranking
		/// </summary>
		public int WDFRank
		{
			get
			{
				return (int)_profileInfo.GetFieldAsNumber("wdfRank", 0);
			}
			set
			{
				_profileInfo.SetField ("wdfRank", value);
			}
		}

		/// <summary>
		/// Number of stars earned by the user
		/// </summary>
		public int NumStarsGained 
		{
			get 
			{
				return (int)_profileInfo.GetFieldAsNumber("stars", 0);
			}
			set
			{
				_profileInfo.SetField ("stars", value);
			}
		}

		/// <summary>
		/// Number of songs unlocked by the user
		/// </summary>
		public int NumSongsUnlocked
		{
			get 
			{
				return (int)_profileInfo.GetFieldAsNumber("unlocks", 0);
			}
			set
			{
				_profileInfo.SetField ("unlocks", value);
			}
		}

		/// <summary>
		/// Number of songs played by the user
		/// </summary>
		public int NumSongsPlayed
		{
			get 
			{
				return (int)_profileInfo.GetFieldAsNumber("songsPlayed", 0);
			}
			set
			{
				_profileInfo.SetField ("songsPlayed", value);
			}
		}

		/// <summary>
		/// Progression for one of our Gamemodes
		/// </summary>
		/// <returns>The of game mode.</returns>
		public double ProgressionOfGameMode(string gameMode)
		{
			LightJSON.JSON progress = _profileInfo.GetFieldAsObject("progression");
			return progress.GetFieldAsNumber(gameMode);
		}


		/// <summary>
		/// The set of unlocked CustomizableItem (avatars or skins)
		/// </summary>
		public Dictionary<CustomizableItem.CustomizableItemType, System.Collections.Generic.HashSet<int>> UnlockedCustomizableItem { get; set; }

		public DancerProfileInfo()
		{
			UnlockedCustomizableItem = new Dictionary<CustomizableItem.CustomizableItemType, System.Collections.Generic.HashSet<int>>();

			_profileInfo = new LightJSON.JSON(LightJSON.JSON.ValueType.OBJECT);
		}

		/// <summary>
		/// Setups the profile information and fills the data 
		/// </summary>
		/// <param name="serverInfo">Json.</param>
		public void SetUp(LightJSON.JSON serverInfo)
		{
			if (serverInfo != null)
			{
				// Replaces the whole JSON, so property setters from then on write into the server
				// object that Upload sends.
				_profileInfo = serverInfo;
				
				List<LightJSON.JSON> unlockedItems = serverInfo.GetFieldAsArray("unlockedAvatars");
				copyJsonUnlockedCustomizableItem(unlockedItems, CustomizableItem.CustomizableItemType.Avatar);

				unlockedItems = serverInfo.GetFieldAsArray("unlockedSkins");
				copyJsonUnlockedCustomizableItem(unlockedItems, CustomizableItem.CustomizableItemType.Skin);

				DancerProfileManager.Instance.EditionInfo.PlayerName = UserNickname;
				DancerProfileManager.Instance.EditionInfo.AvatarId = AvatarId;
				DancerProfileManager.Instance.EditionInfo.SkinId = SkinId;
			}
		}

		//copy the list of unlocked Customizable items from a JSON object into the unlockedCustomizableItem dictionary
		private void copyJsonUnlockedCustomizableItem(List<LightJSON.JSON> unlockedItems, CustomizableItem.CustomizableItemType itemType)
		{
			// The set holds the server's list alone, so unlocks of an earlier profile go.
			if (!UnlockedCustomizableItem.ContainsKey(itemType))
			{
				UnlockedCustomizableItem.Add(itemType, new System.Collections.Generic.HashSet<int>());
			}
			UnlockedCustomizableItem[itemType].Clear();

			foreach (LightJSON.JSON unlockedItem in unlockedItems)
			{
				UnlockedCustomizableItem[itemType].Add((int)unlockedItem.AsNumber());
			}
		}

		public enum GateType
		{
			None,
			Generic,
			JDTV,
			DancerCard,
			SwitchAccount
		}

		/// <summary>
		/// Request the Dancer Profile informations from server, download the databases if not
		/// already existing
		/// </summary>
		public Promise Refresh(GateType _gateType)
		{
			// GateType.None means a background refresh: it shows no upsell, popup or screen
			// transition, and a failed session simply rejects.
			bool silent = (_gateType == GateType.None);
			Deferred deferred = new Deferred();

			OnlineEngine.Session.Refresh().Then((SessionService.PlayerCredentials credentials) => {
				// A valid session skips the upsell and login and goes straight to the database and
				// profile downloads.
				DownloadDatabases(deferred, _gateType);
			}).Fail(() => {
				if(silent)
				{
					deferred.Reject();
				}else
				{
					DisplayUpsell(deferred, _gateType);
				}
			});

			if (!silent)
			{
				UIManagerScript.Instance.PrepareScreenTransition();
			}

			return deferred.Promise;
		}

		private void DisplayUpsell(Deferred deferred, GateType _gateType)
		{
			UnityEngine.GameObject upsellScreen = null;
			// Only Generic, DancerCard and JDTV have upsells. SwitchAccount goes straight to
			// login.
			switch(_gateType)
			{
			case GateType.Generic:
				upsellScreen = UIBuilderScript.Instance.BuildGenericUPlayUpsell();
				break;
			case GateType.DancerCard:
				upsellScreen = UIBuilderScript.Instance.BuildDancerProfileFtue();
				break;

			case GateType.JDTV:
				upsellScreen = UIBuilderScript.Instance.BuildJDTVFtue();
				break;
			}

			if (upsellScreen == null)
			{
				DisplayLoginFlow(deferred, _gateType);
			}
			else
			{
				upsellScreen.transform.Find ("BtnOk").GetComponent<UnityEngine.UI.Button> ().onClick.AddListener (() => {
					// Disabling interaction stops a second tap from starting another login.
					upsellScreen.GetComponent<UnityEngine.CanvasGroup>().interactable = false;
					Statistics.CloseUpsell(_gateType.ToString(), "Ok");
					DisplayLoginFlow(deferred, _gateType);
				});

				UnityEngine.Transform btn = upsellScreen.transform.Find ("BtnClose");
				// Tagging the button "Back" lets the app's back handling press it, which closes
				// the upsell and rejects.
				btn.tag = "Back";
				btn.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener (() => {
					Statistics.CloseUpsell(_gateType.ToString(), "Close");
					UIManagerScript.Instance.DisplayAppPopupScreen (null, 0f, false);
					deferred.Reject ();
				});

				UIManagerScript.Instance.DisplayAppPopupScreen(upsellScreen, 0f, false);
			}
		}

		private void DisplayLoginFlow(Deferred deferred, GateType _gateType)
		{
			OnlineEngine.Session.Login().Then(() => {
				UIManagerScript.Instance.DisplayAppPopupScreen (null, 0f, false);
				// Download is deferred by one zero-delay promise so that it runs after the popup
				// has been closed.
				PromiseFactory.StartNewDeferred(delegate(Deferred dfd) {
					dfd.Resolve();
				},0f).Then(() => {
					DownloadDatabases(deferred, _gateType);
				});
			}).Fail(() => {
				UIManagerScript.Instance.DisplayAppPopupScreen (null, 0f, false);
				deferred.Reject();
			});
		}

		private void DownloadDatabases(Deferred deferred, GateType _gateType)
		{
			DancerProfileManager.Instance.Initialize().Then(()=> {
				DownloadProfile(deferred, _gateType);
			}).Fail(() => {
				if (_gateType != GateType.None)
				{
					UnityEngine.GameObject popup = UIBuilderScript.Instance.BuildNetworkErrorPopup();
					UIManagerScript.Instance.DisplayAppPopupScreen(popup, 3f, false);
				}
				deferred.Reject ();
			});
		}

		private void DownloadProfile(Deferred deferred, GateType _gateType)
		{
			OnlineEngine.DancerProfile.RequestProfile ().Then ((DancerProfileService.PlayerProfile profile) => {
				// A missing "isExisting" counts as true; only an explicit false creates a new
				// profile.
				if (profile.Data.GetFieldAsBool("isExisting", true))
				{
					SetUp (profile.Data);
					deferred.Resolve ();
				} 
				else 
				{
					string country = LanmeRo.Localization.LocalizationManager.Instance.GetSystemCountry();
					// New profiles start with avatar 507 and skin 54. The statistics call below
					// repeats these IDs, so change both together.
					string defaultprofile = "{\"avatar\":507,\"skin\":54,\"jdPoints\":0,\"progression\":{},\"history\":{},\"favorites\":[],\"unlockedAvatars\":[],\"unlockedSkins\":[],\"wdfRank\":0,\"stars\":0,\"unlocks\":0,\"songsPlayed\":0}";
					JSON dancerInfoJson = JSON.Parse(defaultprofile);
					dancerInfoJson["name"] = profile.Credentials.Name;
					dancerInfoJson["nickname"] = profile.Credentials.Name;
					dancerInfoJson["platformId"] = profile.Credentials.ProfileId;
				 	dancerInfoJson["country"] = CountryDatabase.FindCountryCode(country);
					// The default profile is applied locally only after the upload succeeds, so a
					// failed creation leaves the profile unchanged.
					OnlineEngine.DancerProfile.UploadProfile (dancerInfoJson).Then (() => {
						SetUp (dancerInfoJson);
						deferred.Resolve ();
						Statistics.LaunchEditDancerCardSession("new", profile.Credentials.Name, 54, 507);
					}).Fail (() => {
						if (_gateType != GateType.None)
						{
							UnityEngine.GameObject popup = UIBuilderScript.Instance.BuildNetworkErrorPopup();
							UIManagerScript.Instance.DisplayAppPopupScreen(popup, 3f, false);
						}
						deferred.Reject ();
					});
				}
			}).Fail (() => {
				if (_gateType != GateType.None)
				{
					UnityEngine.GameObject popup = UIBuilderScript.Instance.BuildNetworkErrorPopup();
					UIManagerScript.Instance.DisplayAppPopupScreen(popup, 3f, false);
				}
				deferred.Reject ();
			});
		}

		/// <summary>
		/// Upload the current dancer profile information to the server
		/// </summary>
		public Promise Upload()
		{
			// Sends the JSON as it stands, including fields set through the property setters.
			return OnlineEngine.DancerProfile.UploadProfile (_profileInfo);
		}
	}
}
