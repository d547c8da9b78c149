/*
 * Builds the app's screens by instantiating prefabs set in the Inspector, filling their text and
 * images, and wiring their buttons to ConnectionManager, DancerProfileManager, UIManagerScript and
 * Statistics. The class is a scene singleton: Awake registers Instance, and Start fills
 * platformList, which the connection wizard builders read, so those builders must not run before
 * Start. Most wizard screens share one path: a content prefab is instantiated, handed to
 * BuildWizardScreen to be placed in a titled scroll view frame, and then filled with buttons.
 * BuildGenericScreen turns a JSON setup message into a carousel, lobby, in-game or waiting screen,
 * and then adds a navigation bar and a recap panel chosen by the recap type. The builders return
 * the new root object without a parent, so placing and removing it is left to the caller.
 */
using System;
using System.Collections.Generic;
using LanmeRo.Carousel;
using LanmeRo.ConsoleConnection;
using LanmeRo.DancerProfile;
using LanmeRo.Graphics;
using LanmeRo.Lobby;
using LanmeRo.Localization;
using LanmeRo.Misc;
using LanmeRo.Models;
using LanmeRo.Network;
using LightJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LanmeRo
{
    public class UIBuilderScript : MonoBehaviour
    {
        /// <summary>
        /// Describes one console entry in the wizard: the console type matched against
        /// ConsoleServer.Type, the file name of its icon under the Resources folder
        /// ConnectionWizard, and the display name substituted for the PLATFORM keyword in localized
        /// titles.
        /// </summary>
        public struct PlatformItem
        {
            public ConsoleServer.ConsoleType _type;
            public string _buttonTexture;
            public string _dropdownName;

            public PlatformItem(ConsoleServer.ConsoleType type, string buttonTexture, string dropdownName)
            {
                _type = type;
                _buttonTexture = buttonTexture;
                _dropdownName = dropdownName;
            }
        }

        /// <summary>
        /// Describes one game version button: the number handed to ConnectionManager.OnGameSelected
        /// and the text printed on the button.
        /// </summary>
        public struct GameItem
        {
            public int _gameVersion;
            public string _buttonVersionName;
            public string _dropdownName;

            public GameItem(int gameVersion, string buttonVersionName, string dropdownName)
            {
                _gameVersion = gameVersion;
                _buttonVersionName = buttonVersionName;
                _dropdownName = dropdownName;
            }
        }

        /// <summary>
        /// Set once in Awake; the public setter is private, so other classes can only read it.
        /// </summary>
        public static UIBuilderScript Instance { get; private set; }

        // global prefabs
        public GameObject containerPrefab;
        public GameObject bootSequencePrefab;
        public GameObject landingScreenPrefab;

        //connection wizard
        public GameObject helpWizardContainerPrefab;
        public GameObject listContentPrefab;
        public GameObject pressAContentPrefab;
        public GameObject sameNetworkContentPrefab;
        public GameObject networkAboutContentPrefab;
        public GameObject wizardErrorScreenPrefab;
        public GameObject wizardFailScreenPrefab;
        public GameObject wiiUOnlineContentPrefab;
        public GameObject manualIPContentPrefab;
        public GameObject otherContentPrefab;
        public GameObject imageButtonPrefab;
        public GameObject gameButtonPrefab;
        public GameObject consoleButtonPrefab;
        public GameObject consoleNoGameButtonPrefab;

        // photo screen
        public GameObject photoScreenPrefab;

        // gallery screen
        public GameObject galleryScreenPrefab;

        // carousel & actions prefabs
        public GameObject carouselContainerPrefab;
        public GameObject verticalContainerPrefab;
        public GameObject actionsCarouselPrefab;
        public GameObject actionItemPrefab;

        // lobby prefab
        public GameObject lobbyPrefab;
        public GameObject dancerBannerPrefab;

        // in-game screen prefabs
        public GameObject navigationItemPrefab;
        public GameObject pauseSliderPrefab;
        public GameObject shortcutItemPrefab;
        public GameObject coachImagePrefab;
        public GameObject textInfoPrefab;

        //recap prefabs
        public GameObject recapDancerPrefab;
        public GameObject scorePrefab;
        public GameObject starsContainerPrefab;
        public GameObject simpleStarPrefab;
        public GameObject superStarPrefab;
        public GameObject superStarTextImagePrefab;
        public GameObject jewelsContainerPrefab;
        public GameObject[] jewelPrefabs;

        //shock prefabs
        public GameObject sweatRecapPrefab;

        //beat the others prefabs
        public GameObject wvcRecapPrefab;

        //quest prefabs
        public GameObject questRecapPrefab;

        //challenger prefabs
        public GameObject karaokeContainerPrefab;
        public GameObject microPrefab;

        // loading screen prefab
        public GameObject loadingScreenPrefab;

        // profile screen prefab
        public GameObject profileScreenPrefab;

        // error popup prefab.
        public GameObject errorPopupPrefab;

        // wifi popup prefab
        public GameObject wifiPopupPrefab;

        // virtual keyboard prefab
        public GameObject searchFieldPopupPrefab;

        // waiting panel prefab
        public GameObject waitingPanelPrefab;

        // tutorial screen prefab
        public GameObject tutorialPrefab;
        public GameObject controllerTutorialPrefab;

        // licenses panel prefab
        public GameObject licensesPrefab;

        // welcome screen prefab

        public GameObject welcomeScreenPrefab;

        // activity toolbar prefab

        public GameObject activityToolBarPrefab;

        // JD TV prefabs
        public GameObject jdTVScreenPrefab;
        public GameObject jdTVFtuePrefab;

        // Dancer profile prefabs
        public GameObject dancerProfileScreenPrefab;
        public GameObject dancerProfileSummeryPrefab;
        public GameObject dancerCardPrefab;
        public GameObject bigDancerCardPrefab;
        public GameObject saveAndContinueButtonPrefab;
        public GameObject changeNameScreenPrefab;
        public GameObject dancerProfileErrorPopup;
        public GameObject DancerProfileFtue;
        public GameObject dancerProfileValidation;

        //uPlay prefabs
        public GameObject uplayLoginPrefab;
        public GameObject genericUPlayUpsellPrefab;

        /// <summary>
        /// Stays null until Start runs; the platform list, same-network, network-about and console
        /// list screens all iterate over it or search it.
        /// </summary>
        public static List<PlatformItem> platformList;
        /// <summary>
        /// Initialized statically, so it is ready before any instance exists; list order is the
        /// order of the version buttons, highest version first.
        /// </summary>
        public static List<GameItem> gameList = new List<GameItem>
        {
            new GameItem(2017, "2017", "Just Dance 2017"),
            new GameItem(2016, "2016", "Just Dance 2016"),
            new GameItem(2015, "2015", "Just Dance 2015")
        };

        void Awake()
        {
            // Instance must still be null here, so one builder per scene is expected; the check
            // runs before the field is overwritten.
            WSManagerScript.Assert(Instance == null);
            Instance = this;
        }

        void Start()
        {
            // Built in Start rather than statically because the last entry's display name comes
            // from LocalizationManager.Instance, which must already exist at this point; the other
            // three display names are fixed strings.
            platformList = new List<PlatformItem>
            {
                new PlatformItem(ConsoleServer.ConsoleType.PS4, "CW_icon_Ps4", "PS4"),
                new PlatformItem(ConsoleServer.ConsoleType.X1, "CW_icon_XBoxOne", "XBox One"),
                new PlatformItem(ConsoleServer.ConsoleType.WIIU, "CW_icon_WiiU", "Wii U"),
                new PlatformItem(ConsoleServer.ConsoleType.PC, "CW_icon_PC", LocalizationManager.Instance.GetLocalizedString(13924) )
            };
        }

        // #### PHOTO SCREEN ####

        public GameObject BuildPhotoScreen()
        {
            // A plain instantiation; the photo screen prefab needs no wiring here.
            GameObject screenGameObject = Instantiate(photoScreenPrefab);
            return screenGameObject;
        }

        // #### GALLERY SCREEN ####

        public GameObject BuildGalleryScreen()
        {
            GameObject screenGameObject = Instantiate(galleryScreenPrefab);
            return screenGameObject;
        }

        // #### BOOT SEQUENCE ####

        public GameObject BuildBootSequence()
        {
            GameObject screenGameObject = Instantiate(bootSequencePrefab);
            return screenGameObject;
        }

        // #### LANDING SCREEN ####

        public GameObject BuildLandingScreen()
        {
            // The landing screen carries a dancer card nested under its child named
            // DancerProfileButton.
            GameObject screenGameObject = Instantiate(landingScreenPrefab);
            screenGameObject.name = landingScreenPrefab.name;   //remove the (Clone) string after name

            var card = Instantiate(dancerCardPrefab);
            // The flag is set right after Instantiate, before the card component's Start gets a
            // chance to run on a later frame step.
            card.GetComponent<DancerProfileDataSetter>().RefreshOnStart = true;
            // Passing false to SetParent keeps the card's local position, rotation and scale
            // relative to the new parent instead of preserving its world placement; every
            // SetParent call in this class uses that form.
            card.transform.SetParent(screenGameObject.transform.Find("DancerProfileButton"), false);

            return screenGameObject;
        }

        // #### HELP SCREEN ####

        public GameObject BuildTutorialScreen()
        {
            GameObject screenGameObject = Instantiate(tutorialPrefab);

            return screenGameObject;
        }

        public GameObject BuildLicenseScreen()
        {
            GameObject screenGameObject = Instantiate(licensesPrefab);
            // Closing the license screen calls ShowTutorial instead of only destroying this
            // object.
            screenGameObject.transform.Find("BtnClose").GetComponent<Button>().onClick.AddListener(() => UIManagerScript.Instance.ShowTutorial());

            return screenGameObject;
        }


        // #### WELCOME SCREEN ####

        public GameObject BuildWelcomScreen()
        {
            GameObject screenGameObject = Instantiate(welcomeScreenPrefab);

            return screenGameObject;
        }

        // #### CONTROLLER TUTORIAL SCREEN ####
        public GameObject BuildControllerTutorialScreen()
        {
            GameObject screenGameObject = Instantiate(controllerTutorialPrefab);

            // Confirming the controller tutorial starts the connection flow directly.
            screenGameObject.transform.Find("Bottom/btn_OK").GetComponent<Button>().onClick.AddListener(() => {
                ConnectionManager.Instance.LaunchConnectionFlow();                
            });

            return screenGameObject;
        }

        // #### LOADING SCREEN ####

        public GameObject BuildLoadingScreen()
        {
            GameObject screenGameObject = Instantiate(loadingScreenPrefab);
            return screenGameObject;
        }

        // #### PROFILE SCREEN ####

        public GameObject BuildProfileScreen(string errorMessage = null, bool showConfirmButton=false)
        {
            // Shows an optional error line and an optional confirm button; both child objects
            // exist in the prefab and are only switched on or off.
            GameObject screenGameObject = Instantiate(profileScreenPrefab);

            // Title.
            Transform titleGameObject = screenGameObject.transform.Find("content/txt_error");
            // Null and empty messages both hide the error line; an empty string still reaches the
            // assignment below, but the text stays hidden.
            titleGameObject.gameObject.SetActive(!string.IsNullOrEmpty(errorMessage));
            if(errorMessage!=null)
            {
                titleGameObject.GetComponent<Text>().text = errorMessage;
            }

            Transform confirmButton = screenGameObject.transform.Find("content/btn_ok");
            // The listener is attached even when the button is hidden, so showing it later needs
            // no extra wiring; it calls DisplayAppPopupScreen(null, 0), the same call the other
            // popup close buttons in this class use.
            confirmButton.gameObject.SetActive(showConfirmButton);
            confirmButton.GetComponent<Button>().onClick.AddListener(() => {
                UIManagerScript.Instance.DisplayAppPopupScreen(null, 0);
            });

            return screenGameObject;
        }

        // #### JD TV ####

        public GameObject BuildJDTVScreen()
        {
            GameObject screenGameObject = Instantiate(jdTVScreenPrefab);

            return screenGameObject;
        }

        public GameObject BuildJDTVFtue()
        {
            GameObject ftueGameObject = Instantiate(jdTVFtuePrefab);

            return ftueGameObject;
        }

        // #### EDIT NAME ####

        public GameObject BuildEditNameScreen()
        {
            // Layout: the dancer profile screen is the root, the change-name popup goes under its
            // Container child, and the big dancer card sits directly under the root.
            GameObject screenGameObject = Instantiate(dancerProfileScreenPrefab);
            GameObject miniCard = Instantiate(bigDancerCardPrefab);

            var changeNamePopupScreen = Instantiate(changeNameScreenPrefab);
            // GetComponentInChildren returns the first Button found in the popup's hierarchy, so
            // the prefab's child order decides which button saves.
            Button okButton = changeNamePopupScreen.GetComponentInChildren<Button>();
            okButton.onClick.AddListener(() => {
                DancerProfileManager.Instance.SaveAndContinue();
            });

            Transform containerTransform = screenGameObject.transform.Find("Container");
            changeNamePopupScreen.transform.SetParent(containerTransform, false);

            miniCard.transform.SetParent(screenGameObject.transform, false);

            //hide playername while wqe cannot set it
            Text name = miniCard.transform.GetComponentInChildren<Text>();
            name.enabled = false;

            // Init is called only after the popup has been placed under Container.
            changeNamePopupScreen.GetComponent<ChangeNameScreen>().Init();

            return screenGameObject;
        }

        // #### EDIT WITH CAROUSEL ####
        public GameObject BuildEditWithCarouselScreen(JSON _json, HashSet<int> unlockedItems, int currentCustomizableItemId, bool showOkButton)
        {
            // Uses the same dancer profile screen root as BuildEditNameScreen but fills its
            // Container with a carousel built from the JSON catalogue, the set of unlocked item
            // ids and the id of the current item.
            GameObject screenGameObject = Instantiate(dancerProfileScreenPrefab);

            GameObject miniCard = Instantiate(bigDancerCardPrefab);

            DancerProfileCarouselModelBuilder builder = new DancerProfileCarouselModelBuilder();
            // BuildModel must run before InitialRowIndex and InitialItemIndex are read below,
            // since the builder exposes the starting focus only after building the model.
            GameObject carousel = BuildCarouselScreen(builder.BuildModel(_json, unlockedItems, currentCustomizableItemId));
            Carousel.Carousel carouselComponent = carousel.GetComponent<Carousel.Carousel>();

            carouselComponent.SetupFocus(builder.InitialRowIndex, builder.InitialItemIndex, 0);
         
            miniCard.transform.SetParent(screenGameObject.transform, false);

            // HUD widgets that we are forcing below the carousel
            if (carousel != null)
            {
                // The carousel goes under Container first so the optional OK button, added later,
                // follows it in Container's child order.
                carousel.transform.SetParent(screenGameObject.transform.Find("Container"), false);
            }

            if (showOkButton)
            {
                // The save button performs the same SaveAndContinue call as the OK button of the
                // edit-name screen.
                GameObject okButtonObject = Instantiate(saveAndContinueButtonPrefab);
                Button okButton = okButtonObject.GetComponent<Button>();
                okButton.onClick.AddListener(() => {
                    DancerProfileManager.Instance.SaveAndContinue();
                });

                okButtonObject.transform.SetParent(screenGameObject.transform.Find("Container"), false);
            }
            return screenGameObject;
        }

        // #### EDIT DANCER CARD ERROR ####

        public GameObject BuildDancerProfileErorPopup()
        {
            // Quit and Retry both dismiss the popup with DisplayAppPopupScreen(null, 0) as their
            // last step.
            GameObject screenGameObject = Instantiate(dancerProfileErrorPopup);

            screenGameObject.transform.Find("BtnQuit").GetComponent<Button>().onClick.AddListener(() => {
                // Quit first closes the edit dancer card statistics session with null and -1
                // values, then returns to the landing screen before dismissing the popup.
                Statistics.CloseEditDancerCardSession(null, -1, -1);
                DancerProfileManager.Instance.DisplayLandingScreen();
                UIManagerScript.Instance.DisplayAppPopupScreen(null, 0);
            });
            screenGameObject.transform.Find("BtnRetry").GetComponent<Button>().onClick.AddListener(() => {
                // Retry reopens the edit-name screen instead of closing the editing session.
                DancerProfileManager.Instance.DisplayEditNameScreen();
                UIManagerScript.Instance.DisplayAppPopupScreen(null, 0);
            });

            return screenGameObject;
        }

        // #### DANCER PROFILE FTUE ####
        public GameObject BuildDancerProfileFtue()
        {
            // A plain instantiation; the dancer profile FTUE prefab needs no wiring here.
            GameObject ftueGameObject = Instantiate(DancerProfileFtue);

            return ftueGameObject;
        }

        // #### DANCER PROFILE VALIDATION ####
        public GameObject BuildDancerProfileValidation()
        {
            GameObject screenGameObject = Instantiate(dancerProfileValidation);

            screenGameObject.transform.Find("BtnOk").GetComponent<Button>().onClick.AddListener(()=>
            {
                // OK only dismisses the popup; the validation screen has no other button wired
                // here.
                UIManagerScript.Instance.DisplayAppPopupScreen(null, 0);
            });

            // add a mini dancer card
            GameObject miniCard = Instantiate(bigDancerCardPrefab);
            // The card is added after the prefab's own children, so it is the last child of the
            // root and is drawn over them.
            miniCard.transform.SetParent(screenGameObject.transform, false);

            return screenGameObject;
        }


        // #### CONNECTION WIZARD ####
        public GameObject BuildSelectYourPlatformScreen()
        {
            // create container prefab
            GameObject container = Instantiate(listContentPrefab);

            // create borders prefab & add container to border
            GameObject screenGameObject = BuildWizardScreen(container, LocalizationManager.Instance.GetLocalizedString(12961));
            
            // add prefab list to container            
            foreach (PlatformItem platform in platformList)
            {
                // One image button per platformList entry, in list order; the container already
                // sits inside the wizard frame, so each button lands in the scroll view.
                GameObject buttonGameObject = Instantiate(imageButtonPrefab);
 
                // Platform image
                Texture2D tex = UnityEngine.Resources.Load("ConnectionWizard/" + platform._buttonTexture) as Texture2D;
                // The texture is loaded from Resources at ConnectionWizard/ plus the entry's file
                // name; the as cast yields null if the asset is missing or is not a Texture2D.
                buttonGameObject.transform.Find("Image").GetComponent<RawImage>().texture = tex;

                // add button prefab to container
                buttonGameObject.transform.SetParent(container.transform, false);

                // add behaviors
                ConsoleServer.ConsoleType platformType = platform._type;
                // platformType is a per-iteration local, so each listener reports its own console
                // type rather than a shared loop value.
                buttonGameObject.GetComponent<Button>().onClick.AddListener(() => {
                    ConnectionManager.Instance.OnPlatformSelected(platformType);
                });
            }

            // The trailing other entry reports no platform by passing null to OnPlatformSelected.
            GameObject otherContainer = BuildOtherContent(12972, () => {
                ConnectionManager.Instance.OnPlatformSelected(null);
            });
            otherContainer.transform.SetParent(container.transform, false);
            return screenGameObject;
        }

        public GameObject BuildSelectYourGameVersionScreen()
        {
            // create container prefab
            GameObject container = Instantiate(listContentPrefab);

            // create borders prefab & add container to border
            GameObject screenGameObject = BuildWizardScreen(container, LocalizationManager.Instance.GetLocalizedString(12962));
            
            // add prefab list to container            
            foreach (GameItem game in gameList)
            {
                // One text button per gameList entry; the label is the _buttonVersionName string,
                // so the first button reads 2017.
                GameObject buttonGameObject = Instantiate(gameButtonPrefab);
 
                // game name
                buttonGameObject.GetComponentInChildren<Text>().text = game._buttonVersionName;

                // add button prefab to container
                buttonGameObject.transform.SetParent(container.transform, false);

                // add behaviors
                int version = game._gameVersion;
                // version is captured per button, so the first button calls OnGameSelected(2017);
                // the other entry below passes 0 to mean no listed version.
                buttonGameObject.GetComponent<Button>().onClick.AddListener(() => {
                    ConnectionManager.Instance.OnGameSelected(version);
                });
            }

            GameObject otherContainer = BuildOtherContent(12973, () => {
                ConnectionManager.Instance.OnGameSelected(0);
            });
            otherContainer.transform.SetParent(container.transform, false);
            return screenGameObject;
        }

        private GameObject BuildOtherContent(int localizationStringId, UnityAction action)
        {
            // Shared by the three list screens: it builds the trailing entry whose text is the
            // given localization id and whose btn_Continue child runs the given action; the caller
            // parents it, always as the last item of the list.
            GameObject otherContainerGameObject = Instantiate(otherContentPrefab);
            otherContainerGameObject.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocalizedString(localizationStringId);

            Button button = otherContainerGameObject.transform.Find("btn_Continue").GetComponent<Button>();
            button.onClick.AddListener(action);

            return otherContainerGameObject;
        }

        public GameObject BuildPressAScreen(int gameVersion, ConsoleServer.ConsoleType consoleType)
        {
            // create container prefab
            GameObject container = Instantiate(pressAContentPrefab);
            // Init on the content component receives the chosen version and console type before
            // the content is framed.
            container.GetComponent<PressAContent>().Init(gameVersion, consoleType);

            // create borders prefab & add container to border
            GameObject screenGameObject = BuildWizardScreen(container, LocalizationManager.Instance.GetLocalizedString(12963));     //Press A

            return screenGameObject;
        }

        public GameObject BuildSameNetworkScreen(ConsoleServer.ConsoleType consoleType)
        {
            // create container prefab
            GameObject container = Instantiate(sameNetworkContentPrefab);

            // Finds the entry whose type matches; if none matches, Find returns a default
            // PlatformItem whose _dropdownName is null.
            PlatformItem platformItem = platformList.Find((p) => { return p._type == consoleType; });
            string platformName = platformItem._dropdownName;

            // GetLocalizedString receives this dictionary so the PLATFORM keyword in the localized
            // title can be replaced by the console's display name.
            Dictionary<string, string> keywords = new Dictionary<string, string>()
            {
                {"PLATFORM", platformName}
            };

            // create borders prefab & add container to border
            GameObject screenGameObject = BuildWizardScreen(container, LocalizationManager.Instance.GetLocalizedString(12966, keywords));     //Is the platformName on the same network?                  

            // The Yes and DontKnow buttons are looked up in the content object, not in the wizard
            // frame, because they belong to the content prefab.
            Button BtnYesSameNetwork = container.transform.Find("btn_Yes").GetComponent<Button>();
            BtnYesSameNetwork.onClick.AddListener(() => { ConnectionManager.Instance.OnSameNetworkOkValidated(); });
            Button BtnNoSameNetwork = container.transform.Find("btn_DontKnow").GetComponent<Button>();
            BtnNoSameNetwork.onClick.AddListener(() => { ConnectionManager.Instance.OnSameNetworkDontKnowClicked(); });

            return screenGameObject;
        }

        public GameObject BuildNetworkAboutScreen(ConsoleServer.ConsoleType consoleType)
        {
            // create container prefab
            GameObject container = Instantiate(networkAboutContentPrefab);

            // Same platform lookup and keyword dictionary as BuildSameNetworkScreen; here the
            // dictionary serves both the title and the body text.
            PlatformItem platformItem = platformList.Find((p) => { return p._type == consoleType; });
            string platformName = platformItem._dropdownName;

            Dictionary<string, string> keywords = new Dictionary<string, string>()
            {
                {"PLATFORM", platformName}
            };

            // create borders prefab & add container to border
            GameObject screenGameObject = BuildWizardScreen(container, LocalizationManager.Instance.GetLocalizedString(13098, keywords) );     //To find your computer’s IP

            // localize text
            container.transform.Find("Text").GetComponent<Text>().text     = LocalizationManager.Instance.GetLocalizedString(13099, keywords);     //How to find your "XXX" IP        

            // OK moves the flow on through OnNetworkAboutOkValidated, while the second button
            // opens the device's Wi-Fi settings through ConnectionManager.
            Button BtnOkAbout = container.transform.Find("btn_OK").GetComponent<Button>();
            BtnOkAbout.onClick.AddListener( () => { ConnectionManager.Instance.OnNetworkAboutOkValidated(); }  );

            Button BtnWifiParams = container.transform.Find("btn_WifiParameter").GetComponent<Button>();
            BtnWifiParams.onClick.AddListener(() => { ConnectionManager.Instance.LaunchWifiSettings(); });

            
            
            return screenGameObject;
        }

        /// <summary>
        /// Unlike most wizard screens, the fail screen is not wrapped by BuildWizardScreen; its
        /// buttons live under the prefab's own Container child.
        /// </summary>
        public GameObject BuildFailScreen()
        {
            // create container prefab
            GameObject screenGameObject = Instantiate(wizardFailScreenPrefab);

            // add behaviors
            Button BtnRetry = screenGameObject.transform.Find("Container/btn_Retry").GetComponent<Button>();
            BtnRetry.onClick.AddListener( () => { ConnectionManager.Instance.OnFailScreenRetry(); } );

            Button BtnManually = screenGameObject.transform.Find("Container/btn_Manually").GetComponent<Button>();
            // The manual path calls ShowManualIPScreen with true.
            BtnManually.onClick.AddListener(() => { ConnectionManager.Instance.ShowManualIPScreen(true); });

            return screenGameObject;
        }
            
        /// <summary>
        /// consoleType may be null and is passed to the content's Init along with the version;
        /// cancelButton is forwarded to BuildWizardScreen, where false swaps the frame's back
        /// button.
        /// </summary>
        public GameObject BuildManualIPScreen(ConsoleServer.ConsoleType? consoleType, int version, bool cancelButton=true)
        {
            // create container prefab
            GameObject screenGameObject = Instantiate(manualIPContentPrefab);
            screenGameObject.GetComponent<ManualIPContent>().Init(consoleType, version);

            GameObject bordersGameObject = BuildWizardScreen(screenGameObject, LocalizationManager.Instance.GetLocalizedString(12981), cancelButton); //Enter your computer's IP manually
            
            return bordersGameObject;
        }

        public GameObject BuildSelectYourConsoleScreen(List<ConsoleServer> consoles)
        {
            // create container prefab
            GameObject container = Instantiate(listContentPrefab);
            // Reuses listContentPrefab and the same title id as the platform screen, but fills the
            // list with discovered consoles.
            GameObject bordersGameObject = BuildWizardScreen(container, LocalizationManager.Instance.GetLocalizedString(12961));

            foreach (ConsoleServer console in consoles)
            {
                // A version of 0 means the console's title id gave no recognized game version.
                int gameVersion = TitleIDValidator.ExtractGameVersion(console.Type, console.TitleID);

                 GameObject buttonGameObject = null;
                // A recognized version picks the button prefab with a GameName label, which gets a
                // fixed title followed by the version number, for example the title and then 2016;
                // otherwise the no-game prefab without that label is used.
                if (gameVersion != 0)
                {
                    buttonGameObject = Instantiate(consoleButtonPrefab);
                    buttonGameObject.transform.Find("GameName").gameObject.GetComponent<Text>().text = "JUST DANCE " + gameVersion;
                }
                else
                {
                    buttonGameObject = Instantiate(consoleNoGameButtonPrefab);
                }
                // Both button prefabs must have IP and ConsoleName children, since these are
                // filled for either kind.
                buttonGameObject.transform.Find("IP").gameObject.GetComponent<Text>().text = console.IP;
                buttonGameObject.transform.Find("ConsoleName").gameObject.GetComponent<Text>().text = console.Name;

                // Platform image
                foreach (PlatformItem platform in platformList)
                {
                    {
                        // Only the first platform whose type matches sets the icon; if none
                        // matches, the prefab's own sprite stays.
                        if (console.Type == platform._type)
                        {
                            // The same icon file as on the platform screen, but loaded as a Sprite
                            // for an Image component rather than a Texture2D for a RawImage.
                            Sprite img = UnityEngine.Resources.Load("ConnectionWizard/" + platform._buttonTexture, typeof(Sprite)) as Sprite;
                            buttonGameObject.transform.Find("ConsoleIcon").gameObject.GetComponent<Image>().sprite = img;
                            break;
                        }
                    }
                }

                // add button prefab to container
                buttonGameObject.transform.SetParent(container.transform, false);

                // add behaviors
                ConsoleServer targetConsole = console;

                buttonGameObject.GetComponent<Button>().onClick.AddListener(() => {
                    ConnectionManager.Instance.OnConsoleSelected(targetConsole);
                });
            }

            // Same other entry text as the platform screen, but here it opens
            // ShowAppropriateHelpWizardScreen instead of reporting a platform.
            GameObject otherContainer = BuildOtherContent(12972, () => {
                ConnectionManager.Instance.ShowAppropriateHelpWizardScreen();
            });
            otherContainer.transform.SetParent(container.transform, false);

            return bordersGameObject;
        }

        /// <summary>
        /// Wraps a content object in the shared wizard frame: the content becomes the scroll view's
        /// content, the title is set, and the back button is optionally restyled.
        /// </summary>
        private GameObject BuildWizardScreen(GameObject content, string titleText, bool cancelButton = true)
        {
            // create container prefab
            GameObject screenGameObject = Instantiate(helpWizardContainerPrefab);

            //set dynamic position for scroll view - see scrollRectAutoPosition component
            content.transform.SetParent(screenGameObject.transform.Find("Scroll View/Viewport"), false);

            // add listview
            screenGameObject.transform.Find("Scroll View").GetComponent<ScrollRect>().content = content.transform as RectTransform;

            // localize text            
            screenGameObject.transform.Find("Container/Title Text").gameObject.GetComponent<Text>().text = titleText;

            var backbutton = screenGameObject.transform.Find("Top Menu/Back");
            // With the default true the prefab's back button is left as it is; false replaces its
            // sprite, rotates it 45 degrees around z, switches its label to another localization
            // id and marks the exit button as launched from help.
            if (!cancelButton)
            {
                backbutton.GetComponent<Image>().sprite = UnityEngine.Resources.Load<Sprite>("photo_icon_back");
                backbutton.transform.Rotate(new Vector3(0, 0, 45));
                screenGameObject.transform.Find("Top Menu/Text").GetComponent<LocalizedText>().SetLocId(12044);
                backbutton.transform.GetComponent<ExitHelpWizardButton>().LaunchedFromHelp = true;
                
            }

            return screenGameObject;
        }

        /// <summary>
        /// The error screen is not wrapped by BuildWizardScreen; the message is written as given,
        /// with no localization lookup here.
        /// </summary>
        public GameObject BuildWizardErrorScreen(string errorMessage)
        {
            // create container prefab
            GameObject container = Instantiate(wizardErrorScreenPrefab);

            // localize and set text            
            container.transform.Find("Container/Text").gameObject.GetComponent<Text>().text = errorMessage;

            //  add behaviors
            Button BtnOk = container.transform.Find("Container/btn_OK").GetComponent<Button>();
            // OK first lets ConnectionManager react, then closes the wizard statistics session
            // with the ErrorScreen label and a false flag.
            BtnOk.onClick.AddListener(() => { ConnectionManager.Instance.OnErrorScreenOkValidated();
                Statistics.CloseWizardSession("ErrorScreen", false);
            });

            return container;
        }

        public GameObject BuildWiiUOnlineScreen()
        {
            // create container prefab
            GameObject container = Instantiate(wiiUOnlineContentPrefab);

            // create borders prefab & add container to border
            GameObject screenGameObject = BuildWizardScreen(container, LocalizationManager.Instance.GetLocalizedString(13118));

            //  add behaviors
            Button BtnOk = container.transform.Find("btn_OK").GetComponent<Button>();
            // OK continues to the same-network question rather than going back.
            BtnOk.onClick.AddListener(() => { ConnectionManager.Instance.ShowSameNetworkScreen(); });

            return screenGameObject;
        }




        // #### WIFI POPUP ####
        public GameObject BuildWifiPopup()
        {
            GameObject screenGameObject = Instantiate(wifiPopupPrefab);
            Button okBtn = screenGameObject.transform.Find("Container/btn_OK").GetComponent<Button>();
            // OK on the Wi-Fi popup sends the user back to ConnectionManager's landing screen.
            okBtn.onClick.AddListener(()=> { ConnectionManager.Instance.DisplayLandingScreen(); });

            return screenGameObject;
        }


        // #### GENERIC ERROR POPUP ####
        public GameObject BuildErrorPopup(string errorMessage)
        {
            GameObject popup = Instantiate(errorPopupPrefab);
            // Only the controller's title field is set; how the popup shows and closes is left to
            // ErrorPopupController.
            popup.GetComponent<ErrorPopupController>().title = errorMessage;

            return popup;
        }


        // #### NETWORK ERROR POPUP ####
        public GameObject BuildNetworkErrorPopup()
        {
            // The statistics event logs the English text of the string while the popup shows the
            // user's language, so the same error reads the same in statistics whatever the
            // language.
            Statistics.ErrorEvent(LocalizationManager.Instance.GetEnglishLocalizedString(13672));
            return BuildErrorPopup(LocalizationManager.Instance.GetLocalizedString(13672));
        }

        // #### KEYBOARD POPUP ####
        public GameObject BuildSearchFieldPopup(bool isPassword)
        {
            GameObject keyboardPopup = Instantiate(searchFieldPopupPrefab);
            // The keyboard is opened at build time, with masking when isPassword is true.
            keyboardPopup.GetComponent<SearchPopup>().ShowKeyboard(isPassword);
            return keyboardPopup;
        }
        
        // #### GENERIC SCREEN ####

        public GameObject BuildGenericScreen(JSON setup)
        {
            // Dispatches on the __class field; a missing field reads as an empty string and, like
            // any unknown class, makes the method return null.
            string messageType = setup.GetFieldAsString("__class", string.Empty);
            if (messageType == "JD_PhoneUiData")
            {
                GameObject screenGameObject = null;
                JSON mainCarousel = setup.GetField("mainCarousel");
                // The three setups are checked in this order and each one found replaces the
                // object built before it, so when several are present the gameplay setup wins,
                // then the lobby, then the carousel.
                if (mainCarousel != null)
                {
                    // The console carousel builder reads the mainCarousel JSON, unlike the dancer
                    // profile builder used for the editing screen.
                    ConsoleCarouselModelBuilder _builder = new ConsoleCarouselModelBuilder();
                    Carousel.CarouselModel model = _builder.BuildModel(mainCarousel);                    
                           screenGameObject = BuildCarouselScreen(model);

                }
                JSON lobbySetup = setup.GetField("lobbySetup");
                if (lobbySetup != null)
                {
                    screenGameObject = BuildLobbyScreen(lobbySetup);
                }
                JSON gameplaySetup = setup.GetField("gameplaySetup");
                if (gameplaySetup != null)
                {
                    screenGameObject = BuildInGameScreen(gameplaySetup);
                }

                if (screenGameObject == null)
                {
                    // With none of the three setups, an empty container still receives the
                    // navigation bar and recap below.
                    screenGameObject = Instantiate(containerPrefab);
                }

                // The navigation bar and recap are added to whichever screen was chosen, after its
                // own content, so they come later in its child order.
                AddNavigationBar(screenGameObject, setup);
                AddRecapSetup(screenGameObject, setup);


                return screenGameObject;
            }

            if (messageType == "JD_SimplePhoneUiData")
            {
                // Simple and disabled screens both become a waiting screen that receives the whole
                // setup JSON.
                return BuildWaitingScreen(setup);
            }

            if (messageType == "JD_DisabledScreenPhoneUiData")
            {
                return BuildWaitingScreen(setup);
            }

            return null;
        }
        
        /// <summary>
        /// Stacks the navigation items, then the shortcuts, under the screen, each item shifted
        /// from its prefab's own local position by a running gap.
        /// </summary>
        private void AddNavigationBar(GameObject screenGameObject, JSON setupDataDescriptor)
        {
            int backItemIndex = 0;
            float gap = 0;
            // navigation bar
            List<JSON> navigationItems = setupDataDescriptor.GetFieldAsArray("navigationBar");
            foreach (JSON navigationItemData in navigationItems)
            {
                GameObject navigationItemGameObject = Instantiate(navigationItemPrefab);
                Transform transform = navigationItemGameObject.transform;
                Vector3 position = transform.localPosition;
                // Each item's y is its prefab y plus the gap so far, and the gap then grows by
                // twice the prefab y; with a prefab y of -40 the items land at -40, -120 and -200,
                // spaced 80 apart.
                transform.localPosition = new Vector3(position.x, position.y + gap, position.z);
                navigationItemGameObject.transform.SetParent(screenGameObject.transform, false);
                float decal = 2 * position.y;
                // gap is shared with the shortcut loop below, so shortcuts continue the same
                // column below the last navigation item.
                gap += decal;

                // setup title
                string title = navigationItemData.GetFieldAsString("title", string.Empty);
                Text text = navigationItemGameObject.GetComponentInChildren<Text>();
                // Marker sequences are stripped from the title before display.
                text.text = StringProcessor.removeMarkers(title);


                JSON command = JSONParseHelper.GetActionCommand(navigationItemData);
                SimpleButtonScript simpleButtonScript = navigationItemGameObject.GetComponentInChildren<SimpleButtonScript>();
                simpleButtonScript.command = command;
                // Only the first navigation item, where backItemIndex is still 0, is flagged as
                // the back button; every item is flagged as a shortcut.
                simpleButtonScript.isBack = backItemIndex == 0 ? true : false;
                simpleButtonScript.isShortcut = true;
                backItemIndex += 1;
            }

            // shortcuts
            List<JSON> shortcutItems = setupDataDescriptor.GetFieldAsArray("shortcuts");
            foreach (JSON shortcutItemData in shortcutItems)
            {
                GameObject navigationItemGameObject = Instantiate(shortcutItemPrefab);

                Transform transform = navigationItemGameObject.transform;
                Vector3 position = transform.localPosition;
                // The shortcut prefab's own y sets both its offset and its share of the gap, so
                // mixing the two prefabs changes the spacing between the two groups.
                transform.localPosition = new Vector3(position.x, position.y + gap, position.z);
                navigationItemGameObject.transform.SetParent(screenGameObject.transform, false);
                float decal = 2 * position.y;
                gap += decal;

                Text text = navigationItemGameObject.GetComponentInChildren<Text>();
                string title = shortcutItemData.GetFieldAsString("title", string.Empty);
                title = StringProcessor.removeMarkers(title);
                // A GUIStyle copying the label's font, size and style lets applyEllipsis measure
                // the title as the label would draw it and shorten it to the label's rect width.
                GUIStyle measurementFontStyle = new GUIStyle();
                measurementFontStyle.font = text.font;
                measurementFontStyle.fontSize = text.fontSize;
                measurementFontStyle.fontStyle = text.fontStyle;

                text.text = StringProcessor.applyEllipsis(title, measurementFontStyle, text.rectTransform.rect.width);


                JSON command = JSONParseHelper.GetActionCommand(shortcutItemData);
                SimpleButtonScript simpleButtonScript = navigationItemGameObject.GetComponentInChildren<SimpleButtonScript>();
                simpleButtonScript.command = command;
                // Shortcuts never get the back flag.
                simpleButtonScript.isShortcut = true;
            }
        }

        /// <summary>
        /// Builds at most one recap panel from recapSetup and adds it to the screen.
        /// </summary>
        private void AddRecapSetup(GameObject screenGameObject, JSON setupDataDescriptor)
        {
            // Recap Prefab
            JSON recapSetup = setupDataDescriptor.GetFieldAsObject("recapSetup");
            string recapType = recapSetup.GetFieldAsString("recapType", string.Empty);
            JSON recapData = recapSetup.GetFieldAsObject("recapData");

            GameObject recapGameObject = null;

            string recapDisplayText = recapSetup.GetFieldAsString("recapDisplayText", string.Empty);
            // A non-empty recapDisplayText overrides recapType entirely, giving a plain text panel
            // instead of a score recap.
            if (recapDisplayText != null && recapDisplayText != string.Empty)
            {
                recapGameObject = BuildTextRecap(recapDisplayText);
            }
            else
            {

            // Each known type picks a builder; wdf reuses the rival recap, danceMachine shows only
            // the dancer, and any other value adds nothing.
            switch (recapType)
            {
                case "rival":
                    recapGameObject = BuildRivalRecap(recapData);

                    break;
                case "coop":
                    recapGameObject = BuildCoopRecap(recapData);

                    break;
                case "quest":
                    recapGameObject = BuildQuestRecap(recapData);

                    break;
                case "sweat":
                    recapGameObject = BuildSweatRecap(recapData);

                    break;
                case "challenger":
                    recapGameObject = BuildChallengerRecap(recapData);

                    break;
                case "showtime":
                    recapGameObject = BuildShowtimeRecap(recapData);

                    break;
				case "wdf":
					recapGameObject = BuildRivalRecap(recapData);
					
					break;
                case "danceMachine":
                    recapGameObject = BuildBaseRecap();
                    break;
                default:
                    break;
                }
            }

            // The recap is parented last, after the navigation items added earlier.
            if(recapGameObject!=null)   recapGameObject.transform.SetParent(screenGameObject.transform, false);
        }

        private GameObject BuildTextRecap(string text)
        {
            // Wraps the text in a new JSON object with a displayText field so the waiting panel
            // can show it the same way it shows a setup message.
            JSON setup = new JSON(JSON.ValueType.OBJECT);
            setup.SetField("displayText", text);

            GameObject containerGameObject = Instantiate(containerPrefab);

            GameObject waitingScreen = Instantiate(waitingPanelPrefab);
            waitingScreen.transform.SetParent(containerGameObject.transform, false);
            waitingScreen.GetComponent<WaitingScreenController>().Setup = setup;

            // The panel's BG child is switched off so the text sits over the screen instead of a
            // full background.
            waitingScreen.transform.Find("BG").gameObject.SetActive(false);

            return containerGameObject;
        }

        private GameObject BuildRivalRecap(JSON recapData)
        {
            // Numbers come back as doubles and the cast truncates toward zero, so 3.9 stars
            // becomes 3; missing fields read as 0.
            int stars = (int)recapData.GetFieldAsNumber("stars", 0d);
            int score = (int)recapData.GetFieldAsNumber("songScore", 0d);

            GameObject containerGameObject = Instantiate(containerPrefab);
            GameObject recapDancer = Instantiate(recapDancerPrefab);
            recapDancer.transform.SetParent(containerGameObject.transform, false);

            GameObject scoreText = Instantiate(scorePrefab);
            scoreText.transform.SetParent(containerGameObject.transform, false);
            // The score is formatted by StringProcessor.formatScore rather than written raw.
            scoreText.GetComponent<Text>().text = StringProcessor.formatScore(score);

            GameObject starsContainer = Instantiate(starsContainerPrefab);
            starsContainer.transform.SetParent(containerGameObject.transform, false);
            // The dancer is passed so a super star label can be placed in its parent, the recap
            // container.
            instantiateStars(starsContainer, stars, recapDancer);

            return containerGameObject;
        }

        private GameObject BuildCoopRecap(JSON recapData)
        {
            // Each diamond i uses its own prefab, jewelPrefabs[i]; 3 diamonds instantiate
            // jewelPrefabs[0], [1] and [2] in that order, and 0 adds none.
            int diamonds = (int)recapData.GetFieldAsNumber("diamonds", 0d);

            GameObject containerGameObject = Instantiate(containerPrefab);
            GameObject recapDancer = Instantiate(recapDancerPrefab);
            recapDancer.transform.SetParent(containerGameObject.transform, false);

            GameObject jewelsContainer = Instantiate(jewelsContainerPrefab);
            jewelsContainer.transform.SetParent(containerGameObject.transform, false);
            for (int i = 0; i < diamonds; i++)
            {
                GameObject jewel = Instantiate(jewelPrefabs[i]);
                jewel.transform.SetParent(jewelsContainer.transform, false);
            }

            return containerGameObject;
        }

        private GameObject BuildQuestRecap(JSON recapData)
        {
            // Missing fields read as 0 and fractional values are truncated by the cast.
            int totalPoints = (int)recapData.GetFieldAsNumber("questTotalPoints", 0d);
            int rank = (int)recapData.GetFieldAsNumber("questRank", 0d);

            GameObject containerGameObject = Instantiate(containerPrefab);
            GameObject recapDancer = Instantiate(recapDancerPrefab);
            recapDancer.transform.SetParent(containerGameObject.transform, false);

            GameObject questContainer = Instantiate(questRecapPrefab);
            questContainer.transform.SetParent(containerGameObject.transform, false);
            // FindChild looks up a direct child by name, as Find does here, so Points and
            // RankValue must be direct children of the quest prefab.
            questContainer.transform.FindChild("Points").GetComponent<Text>().text = StringProcessor.formatScore(totalPoints);
            questContainer.transform.FindChild("RankValue").GetComponent<Text>().text = StringProcessor.makeRankString(rank);

            return containerGameObject;
        }

        private GameObject BuildSweatRecap(JSON recapData)
        {
            int stars = (int)recapData.GetFieldAsNumber("stars", 0d);
            // Calories stay as doubles and go to StringProcessor.formatCalories unrounded.
            double songCalories = recapData.GetFieldAsNumber("songCalories", 0d);
			double playlistCalories = recapData.GetFieldAsNumber("playlistCalories", 0d);
			GameObject containerGameObject = Instantiate(containerPrefab);
            GameObject recapDancer = Instantiate(recapDancerPrefab);
            recapDancer.transform.SetParent(containerGameObject.transform, false);

            GameObject starsContainer = Instantiate(starsContainerPrefab);
            starsContainer.transform.SetParent(containerGameObject.transform, false);
            instantiateStars(starsContainer, stars, recapDancer);

            GameObject sweatContainer = Instantiate(sweatRecapPrefab);
            // The playlist panel is looked up before the container is reparented; the lookup does
            // not depend on the parent.
            GameObject sweatPlaylistPanel = sweatContainer.transform.FindChild("Playlist").gameObject;
            sweatContainer.transform.SetParent(containerGameObject.transform, false);
            sweatContainer.transform.FindChild("SongScoreValue").GetComponent<Text>().text = StringProcessor.formatCalories(songCalories);
			sweatPlaylistPanel.transform.FindChild("PlaylistScoreValue").GetComponent<Text>().text = StringProcessor.formatCalories(playlistCalories);
			// The playlist panel is hidden only when its value is exactly 0, after its text has
			// already been set.
			if (playlistCalories == 0)
			{
				sweatPlaylistPanel.SetActive(false);
			}

			return containerGameObject;
        }

        private GameObject BuildChallengerRecap(JSON recapData)
        {
            // Same score, stars and dancer layout as the rival recap, plus an optional versus
            // banner.
            int stars = (int)recapData.GetFieldAsNumber("stars", 0d);
            int score = (int)recapData.GetFieldAsNumber("songScore", 0d);

            GameObject containerGameObject = Instantiate(containerPrefab);
            GameObject recapDancer = Instantiate(recapDancerPrefab);
            recapDancer.transform.SetParent(containerGameObject.transform, false);

            GameObject scoreText = Instantiate(scorePrefab);
            scoreText.transform.SetParent(containerGameObject.transform, false);
            scoreText.GetComponent<Text>().text = StringProcessor.formatScore(score);

            GameObject starsContainer = Instantiate(starsContainerPrefab);
            starsContainer.transform.SetParent(containerGameObject.transform, false);
            instantiateStars(starsContainer, stars, recapDancer);

            // battle recap
            if (recapData.HasField("challengeVictory"))
            {
                bool victory = recapData.GetFieldAsBool("challengeVictory", false);
                GameObject wvcContainer = Instantiate(wvcRecapPrefab);
                wvcContainer.transform.SetParent(containerGameObject.transform, false);
                wvcContainer.GetComponent<LocalizedText>().SetLocId(victory ? 12905 : 12906);
            }

            return containerGameObject;
        }

        private GameObject BuildShowtimeRecap(JSON recapData)
        {
            // One microphone prefab per counted microphone; 0 or a negative count adds none.
            int microphones = (int)recapData.GetFieldAsNumber("microphones", 0d);

            GameObject containerGameObject = Instantiate(containerPrefab);
            GameObject recapDancer = Instantiate(recapDancerPrefab);
            recapDancer.transform.SetParent(containerGameObject.transform, false);

            GameObject karaokeContainer = Instantiate(karaokeContainerPrefab);
            karaokeContainer.transform.SetParent(containerGameObject.transform, false);
            for (int i = 0; i < microphones; i++)
            {
                GameObject mic = Instantiate(microPrefab);
                mic.transform.SetParent(karaokeContainer.transform, false);
            }

            return containerGameObject;
        }

        /// <summary>
        /// The minimal recap: an empty container holding only the recap dancer.
        /// </summary>
        private GameObject BuildBaseRecap()
        {
            GameObject containerGameObject = Instantiate(containerPrefab);
            GameObject recapDancer = Instantiate(recapDancerPrefab);
            recapDancer.transform.SetParent(containerGameObject.transform, false);

            return containerGameObject;
        }

        /// <summary>
        /// Builds the shared part of the in-game screen: a container with an optional pause slider.
        /// </summary>
        private GameObject BuildInGameScreenBase(JSON gameplaySetup)
        {
            GameObject inGameGameObject = Instantiate(containerPrefab);

            // pause slider
            JSON pauseSliderSetup = gameplaySetup.GetField("pauseSlider");
            // Without a pauseSlider field the screen gets no slider at all.
            if (pauseSliderSetup != null)
            {
                // Pause slider prefab
                GameObject pauseSliderGameObject = Instantiate(pauseSliderPrefab);
                pauseSliderGameObject.transform.SetParent(inGameGameObject.transform, false);

                JSON actions = pauseSliderSetup.GetField("actions");
                // Only the first action's title is used for the slider label, and only when
                // actions is a non-empty array; otherwise the prefab's label stays.
                if (actions != null && actions.IsArray && actions.Elements.Count > 0)
                {
                    ItemAction item = new ItemAction(actions[0]);

                    Text sliderText = pauseSliderGameObject.GetComponentInChildren<Text>();
                    if(sliderText!=null)    sliderText.text = item.title;
                }

                PauseSliderScript pauseSliderScript = pauseSliderGameObject.GetComponent<PauseSliderScript>();
                // The command is set whenever the slider exists, taken from the default action of
                // the slider setup rather than from the first action.
                pauseSliderScript.command = JSONParseHelper.GetDefaultActionCommand(pauseSliderSetup);
            }

            return inGameGameObject;
        }
        /// <summary>
        /// Adds, in order, the dancer banner, the coach image and the info text, so each is drawn
        /// over the ones added before it.
        /// </summary>
        private GameObject BuildInGameScreen(JSON gameplaySetup)
        {
            GameObject inGameGameObject= BuildInGameScreenBase(gameplaySetup);

            // Dancer banner
            GameObject dancerBannerGameObject = Instantiate(dancerBannerPrefab);
            dancerBannerGameObject.transform.SetParent(inGameGameObject.transform, false);

            // Coach image
            string coachImageURL = gameplaySetup.GetFieldAsString("coachImage", string.Empty);
            GameObject coachGameObject = Instantiate(coachImagePrefab);
            coachGameObject.transform.SetParent(inGameGameObject.transform, false);
            // The URL defaults to an empty string; ImageLoaderComponent receives it and does its
            // own loading.
            coachGameObject.GetComponentInChildren<ImageLoaderComponent>().ImageUrl = coachImageURL;

            //  Info text
            string infoText = gameplaySetup.GetFieldAsString("text", string.Empty);
            GameObject textInfoGameObject = Instantiate(textInfoPrefab);
            textInfoGameObject.transform.SetParent(inGameGameObject.transform, false);

            Text text = textInfoGameObject.GetComponent<Text>();
            // The info text is set only when the prefab's root carries a Text component.
            if(text!=null) text.text = infoText;

            return inGameGameObject;
        }


        // #### CAROUSEL & ACTIONS ####
        private GameObject BuildCarouselScreen(CarouselModel _carouselModel)
        {
            // Both scrollers are children of one container whose Carousel component links the
            // model to them.
            GameObject carouselContainer = Instantiate(carouselContainerPrefab);

            GameObject actionsCarousel = Instantiate(actionsCarouselPrefab);
            actionsCarousel.transform.SetParent(carouselContainer.transform, false);
            CarouselScroller actionsCarouselScroller = null;
            // The actions carousel is always instantiated, but its scroller is handed to Link only
            // when the model has visible actions; otherwise Link receives null for it.
            if( _carouselModel.HasVisibleActions) { 
                actionsCarouselScroller = actionsCarousel.GetComponent<CarouselScroller>();
            }

            GameObject verticalContainer = Instantiate(verticalContainerPrefab);
            verticalContainer.transform.SetParent(carouselContainer.transform, false);
            CarouselScroller verticalContainerScroller = verticalContainer.GetComponent<CarouselScroller>();

            Carousel.Carousel _carousel = carouselContainer.GetComponent<Carousel.Carousel>();
            _carousel.Link(_carouselModel, verticalContainerScroller, actionsCarouselScroller);

            // disable carousel
            _carousel.SetEnabled(_carouselModel.IsEnabled);

            return carouselContainer;
        }

        // #### LOBBY ####
        private GameObject BuildLobbyScreen(JSON lobbySetup)
        {
            // Layout: an empty container holding the dancer banner, the lobby prefab and an
            // optional change-profile shortcut.
            GameObject lobbyGameObject = Instantiate(containerPrefab);

            // Dancer banner
            GameObject dancerBannerGameObject = Instantiate(dancerBannerPrefab);
            dancerBannerGameObject.transform.SetParent(lobbyGameObject.transform, false);

            // Lobby Prefab
            GameObject coachLobbyGameObject = Instantiate(lobbyPrefab);
            coachLobbyGameObject.transform.SetParent(lobbyGameObject.transform, false);
            // The lobby setup JSON is handed over to CoachScreenController as it stands; this
            // builder reads only its changeProfile field.
            coachLobbyGameObject.GetComponent<CoachScreenController>().LobbySetupJsonObject = lobbySetup;

            // Change profile
            JSON changeProfileJSON = lobbySetup.GetField("changeProfile");

            // The shortcut is built only when changeProfile is a JSON object.
            if (changeProfileJSON != null && changeProfileJSON.IsObject)
            {
                GameObject changeProfileGameObject = Instantiate(shortcutItemPrefab);
                changeProfileGameObject.transform.SetParent(lobbyGameObject.transform, false);
                string title = changeProfileJSON.GetFieldAsString("title", string.Empty);
                Text text = changeProfileGameObject.GetComponentInChildren<Text>();
                text.text = StringProcessor.removeMarkers(title);


                List<ItemAction> actions = JSONParseHelper.GetActions(changeProfileJSON);
                // Only the first action's command is used; with no actions the button keeps
                // whatever command its prefab has.
                if (actions.Count > 0)
                {
                    SimpleButtonScript simpleButtonScript = changeProfileGameObject.GetComponentInChildren<SimpleButtonScript>();
                    simpleButtonScript.command = actions[0].command;
                }

                Transform transform = changeProfileGameObject.transform;
                Vector3 position = transform.localPosition;
                // The shortcut is moved 200 units down from its prefab position.
                changeProfileGameObject.transform.localPosition = new Vector3(position.x, position.y - 200, position.z);
            }

            return lobbyGameObject;
        }

        // #### WAITING SCREEN ####
        private GameObject BuildWaitingScreen(JSON setup)
        {
            // Wraps the waiting panel in the shared container prefab and gives the panel's
            // controller the full setup JSON.
            GameObject containerGameObject = Instantiate(containerPrefab);

            GameObject waitingScreen = Instantiate(waitingPanelPrefab);
            waitingScreen.transform.SetParent(containerGameObject.transform, false);
            waitingScreen.GetComponent<WaitingScreenController>().Setup = setup;

            return containerGameObject;
        }

        //Instantiation prefab star 
        private void instantiateStars(GameObject starContainer, int stars, GameObject recapDancer)
        {
            var starsToBeInstantiate = stars;
            GameObject currentStarRecapPrefab = simpleStarPrefab;
            // 3 stars give 3 simple stars; 6 or 7 stars both give 5 super stars and the label; 0
            // or a negative count adds no star.
            if (stars > 5)
            {
                currentStarRecapPrefab = superStarPrefab;
                starsToBeInstantiate = 5;
                var superStarText = Instantiate(superStarTextImagePrefab);
                // The label goes under recapDancer's parent, so recapDancer must already be
                // parented to the recap container, as every caller does before calling this.
                superStarText.transform.SetParent(recapDancer.transform.parent, false);

            }
            for (int k = 0; k < starsToBeInstantiate; k++)
            {
                GameObject star = Instantiate(currentStarRecapPrefab);
                star.transform.SetParent(starContainer.transform, false);
            }
        }

        // #### uPlay prefabs ####
        public GameObject BuildUPlayLogin()
        {
            // A plain instantiation; the caller places and drives the login object.
            GameObject instance = Instantiate(uplayLoginPrefab);
            return instance;
        }
        public GameObject BuildGenericUPlayUpsell()
        {
            // A plain instantiation; the caller places and drives the upsell object.
            GameObject instance = Instantiate(genericUPlayUpsellPrefab);
            return instance;
        }
    }
}
