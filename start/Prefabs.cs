// The start's prefabs: what each prefab asset of the scene file holds for the code that instantiates it
// (../shared/PREFABS.md): the project's components on its root, the children the code finds or binds, its nested
// prefabs, the tags the code compares, and each button's click as the prefab file saves it, a persistent call on the
// prefab's own component that Instantiate moves onto the clone's. No art and no layout values.
using System;
using System.Collections.Generic;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LanmeRo;
using LanmeRo.Carousel;
using LanmeRo.ConsoleConnection;
using LanmeRo.DancerProfile;
using LanmeRo.Graphics;
using LanmeRo.JDTV;
using LanmeRo.Localization;
using LanmeRo.Lobby;
using LanmeRo.MediaPlayer;
using LanmeRo.Photo;
using LanmeRo.Start;

/// <summary>
/// Builds the prefab assets that Scene.Wake asks for: Wake passes the name of each empty public
/// GameObject field to Build, which looks up a builder by that name and lets it add components,
/// make child objects by path and wire clicks. A builder that needs another prefab calls Build
/// itself, so nested prefabs such as carouselItemPrefab are built while their holder's builder
/// runs. A GameObject[] field asks for its name followed by an index from 0 to 4; names with no
/// entry here, such as jewelPrefabs0, come back as plain assets.
/// </summary>
internal static class Prefabs
{
    // By the field that references the prefab; a prefab not named here is an empty object that the code only parents.
    private static readonly Dictionary<string, Action<GameObject>> Builders = new Dictionary<string, Action<GameObject>>
    {
        // The scene roots' prefabs.
        { "_resourceLoadWorkerPrefab", p => p.AddComponent<LanmeRo.Resources.LoadWorker>() },
        { "FullScreenPrefab", p => p.AddComponent<FullScreenController>() },

        // Boot, landing, welcome, help.
        { "bootSequencePrefab", p => Add(p, typeof(BootSequence), typeof(RawImage)) },
        { "landingScreenPrefab", p =>
            {
                p.AddComponent<LandingScreenController>();
                // Click<T> adds the DancerProfileButton to the child first, then a Button on the
                // same object, and binds the click to OpenDancerProfile of that very component.
                Click<DancerProfileButton>(p, "DancerProfileButton", button => button.OpenDancerProfile);
                Click<PlayButton>(p, "PlayButton", button => button.OpenStart);
                Click<PhotoButton>(p, "PhotoButton", button => button.OpenPhoto);
                Click<JDTVButton>(p, "JDTVButton", button => button.OpenJDTV);
                // The help button carries a TutorialController of its own, separate from the one
                // on tutorialPrefab's root; its click opens the tutorial.
                Click<TutorialController>(p, "HelpButton", help => help.OpenTutorial);
                // Later calls find "WifiStatus" through Transform.Find, so the two paths below
                // reuse this object and put their children under it instead of making a second
                // WifiStatus.
                var wifi = Child<WifiStatus>(p, "WifiStatus");
                wifi.wifiImage = Child<RawImage>(p, "WifiStatus/wifiImage");
                wifi.statusText = Child<Text>(p, "WifiStatus/statusText");
            } },
        { "dancerCardPrefab", DancerCard },
        { "welcomeScreenPrefab", p => Click<WelcomeButton>(p, "BtnClose", button => button.HideWelcomeScreen).tag = "Back" },
        { "tutorialPrefab", p =>
            {
                var help = p.AddComponent<TutorialController>();
                // Each handler from here to BtnWebPage is a method of the one TutorialController
                // on the root, so all six buttons talk to the same controller.
                Click(p, "BtnClose", help.CloseTutorial);
                Click(p, "BtnLicenses", help.ShowLicenses);
                Click(p, "BtnManualIP", help.ShowManualIp);
                Click(p, "BtnSwitchAccount", help.SwitchAccount);
                Click(p, "BtnFeedback", help.GiveFeedback);
                Click(p, "BtnWebPage", help.SendToVallaraWebpage);
                // The privacy button differs: its click goes to a PrivacyPolicyButton added on the
                // button's own object, not to the root's controller.
                Click<PrivacyPolicyButton>(p, "BtnPrivacyPolicy", button => button.OpenLink);
            } },
        { "licensesPrefab", p => { p.tag = "LicensesScreen"; Click(p, "BtnClose"); } },
        { "controllerTutorialPrefab", p => Click(p, "Bottom/btn_OK") },

        // The connection wizard.
        { "helpWizardContainerPrefab", p =>
            {
                p.tag = "ConnectionWizard";
                // This one call makes both "Scroll View" and its "Viewport" child; the next line
                // finds the existing "Scroll View" and only adds a ScrollRect to it.
                Child(p, "Scroll View/Viewport");
                Child(p, "Scroll View", typeof(ScrollRect));
                Child(p, "Container/Title Text", typeof(Text));
                // The Image is added first; Click<ExitHelpWizardButton> then finds the same object
                // and adds its component and a Button beside it.
                Child(p, "Top Menu/Back", typeof(Image));
                Click<ExitHelpWizardButton>(p, "Top Menu/Back", button => button.ExitHelpWizard);
                // Set writes the private locId field through reflection, with the value the prefab
                // file saves.
                Set(Child<LocalizedText>(p, "Top Menu/Text"), "locId", 12040);
            } },
        { "pressAContentPrefab", p =>
            {
                // Each field of the content gets a child made with the component type the field
                // holds.
                var content = p.AddComponent<PressAContent>();
                content.mainScreen = Child<RawImage>(p, "mainScreen");
                content.deviceScreen = Child<RawImage>(p, "deviceScreen");
                content.titleMainScreen = Child<Text>(p, "titleMainScreen");
                content.launchTheGameText = Child<Text>(p, "launchTheGameText");
                // Without a handler the Button gets no persistent call; it is only kept in btnOk
                // for the content's own code.
                content.btnOk = Click(p, "btnOk");
            } },
        { "sameNetworkContentPrefab", p => { Click(p, "btn_Yes"); Click(p, "btn_DontKnow"); } },
        { "networkAboutContentPrefab", p => { Child(p, "Text", typeof(Text)); Click(p, "btn_OK"); Click(p, "btn_WifiParameter"); } },
        { "wiiUOnlineContentPrefab", p => Click(p, "btn_OK") },
        { "manualIPContentPrefab", p =>
            {
                var content = p.AddComponent<ManualIPContent>();
                content.platformDropdown = Child<Dropdown>(p, "platformDropdown");
                content.gameDropdown = Child<Dropdown>(p, "gameDropdown");
                content.ipInputField = Child<InputField>(p, "ipInputField");
                content.btnOk = Click(p, "btnOk");
            } },
        { "otherContentPrefab", p => { Child(p, "Text", typeof(Text)); Click(p, "btn_Continue"); } },
        { "imageButtonPrefab", p => { p.AddComponent<Button>(); Child(p, "Image", typeof(RawImage)); } },
        { "gameButtonPrefab", p => { p.AddComponent<Button>(); Child(p, "Text", typeof(Text)); } },
        { "consoleButtonPrefab", p => { ConsoleButton(p); Child(p, "GameName", typeof(Text)); } },
        { "consoleNoGameButtonPrefab", ConsoleButton },
        { "wizardErrorScreenPrefab", p => { Child(p, "Container/Text", typeof(Text)); Click(p, "Container/btn_OK"); } },
        { "wizardFailScreenPrefab", p => { Click(p, "Container/btn_Retry"); Click(p, "Container/btn_Manually"); } },
        { "wifiPopupPrefab", p => Click(p, "Container/btn_OK") },
        { "loadingScreenPrefab", p => Click<LoadingPanelController>(p, "BtnCancel", panel => panel.CancelButtonTapped) },
        { "profileScreenPrefab", p => { Child(p, "content/txt_error", typeof(Text)); Click(p, "content/btn_ok"); } },

        // The console's screens: carousel, lobby, in-game, recaps.
        { "carouselContainerPrefab", p => p.AddComponent<LanmeRo.Carousel.Carousel>().focusedCategoryNameLabel = Child(p, "focusedCategoryNameLabel", typeof(Text), typeof(Animator)) },
        { "verticalContainerPrefab", p => p.AddComponent<CarouselScroller>().itemPrefab = Build("rowPrefab") },
        { "rowPrefab", p => p.AddComponent<CarouselScroller>().itemPrefab = Build("carouselItemPrefab") },
        { "carouselItemPrefab", p =>
            {
                var item = p.AddComponent<CarouselItemScript>();
                item.title = Child<Text>(p, "title");
                item.image = Child<ImageLoaderComponent>(p, "image");
                item.lockedIcon = Child(p, "lockedIcon");
                item.button = Child<CarouselButton>(p, "button");
                // The item listens on its CarouselButton's own OnClick event, not on a Button's
                // onClick, so the tap reaches CarouselItemScript.OnClick through that component.
                UnityEventTools.AddPersistentListener(item.button.OnClick, item.OnClick);
            } },
        { "actionsCarouselPrefab", p => p.AddComponent<CarouselScroller>().itemPrefab = Build("actionItemPrefab") },
        { "actionItemPrefab", p =>
            {
                var action = p.AddComponent<ActionItemScript>();
                // The returned Button goes into action.button, and its click calls the root's
                // ActionItemScript.OnClick.
                action.button = Click(p, "button", action.OnClick);
                Child(p, "button/Text", typeof(Text));
            } },
        { "lobbyPrefab", p =>
            {
                var lobby = p.AddComponent<CoachScreenController>();
                // activityPrefab is a child object inside the lobby prefab, not an asset of its
                // own; coachLanePrefab and startButtonPrefab below are separate assets.
                lobby.activityPrefab = Child(p, "activityPrefab");
                // GameObject.Prefab is called without Build, so no builder runs and the lane asset
                // gets no components from here.
                lobby.coachLanePrefab = GameObject.Prefab("coachLanePrefab");
                lobby.coachItemPrefab = Build("coachItemPrefab");
                // The asset is made with a Button, and the field keeps that Button rather than the
                // object.
                lobby.startButtonPrefab = GameObject.Prefab("startButtonPrefab", typeof(Button)).GetComponent<Button>();
            } },
        { "coachItemPrefab", p =>
            {
                var coach = p.AddComponent<CoachItemScript>();
                coach.imageLoader = Child<ImageLoaderComponent>(p, "imageLoader");
                coach.highlightImage = Child<Image>(p, "highlightImage");
                // A null path puts the Button on the prefab's root, so a tap anywhere on the item
                // calls the coach's OnClick.
                Click(p, null, coach.OnClick);
            } },
        { "dancerBannerPrefab", Dancer },
        { "recapDancerPrefab", Dancer },
        { "navigationItemPrefab", SimpleButton },
        { "shortcutItemPrefab", SimpleButton },
        { "pauseSliderPrefab", p => { p.AddComponent<PauseSliderScript>(); Child(p, "Slider", typeof(Slider)); Child(p, "Text", typeof(Text)); } },
        { "coachImagePrefab", p => p.AddComponent<ImageLoaderComponent>() },
        { "textInfoPrefab", p => p.AddComponent<Text>() },
        { "waitingPanelPrefab", p => { p.AddComponent<WaitingScreenController>().displayText = Child<Text>(p, "displayText"); Child(p, "BG"); } },
        { "scorePrefab", p => p.AddComponent<Text>() },
        { "wvcRecapPrefab", p => p.AddComponent<LocalizedText>() },
        { "questRecapPrefab", p => { Child(p, "Points", typeof(Text)); Child(p, "RankValue", typeof(Text)); } },
        { "sweatRecapPrefab", p => { Child(p, "SongScoreValue", typeof(Text)); Child(p, "Playlist/PlaylistScoreValue", typeof(Text)); } },

        // Popups.
        { "errorPopupPrefab", p =>
            {
                var popup = p.AddComponent<ErrorPopupController>();
                popup.errorText = Child<Text>(p, "errorText");
                // The popup's fields hold objects, so the buttons' GameObjects are kept rather
                // than the Buttons.
                popup.yesButton = Click(p, "yesButton").gameObject;
                popup.noButton = Click(p, "noButton").gameObject;
                // Only a confirmation shows them.
                popup.yesButton.SetActive(false);
                popup.noButton.SetActive(false);
            } },
        { "searchFieldPopupPrefab", p => { p.tag = "SearchFieldPopup"; p.AddComponent<SearchPopup>().inputField = Child<InputField>(p, "inputField"); } },

        // Photo booth and gallery.
        { "photoScreenPrefab", p =>
            {
                var screen = p.AddComponent<PhotoScreen>();
                // The camera image gets an AspectRatioFitter beside its RawImage in the same call.
                screen.CamContainer = Child<RawImage>(p, "CamContainer", typeof(AspectRatioFitter));
                screen.PropsContainer = Child<RawImage>(p, "PropsContainer");
                screen.PropsScalerShadow = Child(p, "PropsScalerShadow");
                screen.WatermarkLogo = Child(p, "WatermarkLogo");
                screen.PhotoScreenUI = Child(p, "PhotoScreenUI");
                Click(p, "PhotoScreenUI/BtnTakePhoto", screen.TakePhoto);
                Click(p, "PhotoScreenUI/BtnBack", screen.Cancel);
                Click(p, "PhotoScreenUI/BtnGallery", screen.OpenGallery);
                // SwitchCamBtn and SendDebugBtn are kept as objects so the screen can show or hide
                // them; the debug send button starts hidden.
                screen.SwitchCamBtn = Click(p, "PhotoScreenUI/SwitchCamBtn", screen.ChangeCam).gameObject;
                screen.ValidationUI = Child(p, "ValidationUI");
                screen.ValidationText = Child<Text>(p, "ValidationUI/ValidationText");
                Click(p, "ValidationUI/BtnValid", screen.ValidPhoto);
                Click(p, "ValidationUI/BtnCancel", screen.CancelPhoto);
                screen.SendDebugBtn = Click(p, "ValidationUI/SendDebugBtn", screen.ValidPhotoDebug).gameObject;
                screen.SendDebugBtn.SetActive(false);
                screen.CarouselProps = Child(p, "CarouselProps", typeof(CanvasGroup));
                screen.VignetteContainer = Child(p, "CarouselProps/VignetteContainer");
                // The props carousel sits on the same VignetteContainer object that the screen
                // keeps, and gets the vignette prefab that Vignette builds.
                Child<PropsCarousel>(p, "CarouselProps/VignetteContainer").VignettePrefab = Build("VignettePrefab");
                screen.BlackSolid = Child(p, "BlackSolid", typeof(Animator));
                screen.FlashSolid = Child(p, "FlashSolid");
                // The Animator added to BlackSolid two lines up also goes into the private
                // BlackSolidAnimator field, so both fields lead to that one object's animator.
                Set(screen, "BlackSolidAnimator", screen.BlackSolid.GetComponent<Animator>());
                // The band where a touch scales the prop: its lower and upper markers.
                var zone = new[] { Child(p, "ExcludeZoneBottom"), Child(p, "ExcludeZoneTop") };
                // PhotoInput and PropsScaler share one array, so both read the same two markers in
                // the same order, bottom then top.
                p.AddComponent<PhotoInput>().ExcludeZone = zone;
                var scaler = p.AddComponent<PropsScaler>();
                scaler.ExcludeZone = zone;
                scaler.EnableObjects = new[] { screen.PropsScalerShadow };
                // The chained assignment gives EnableObjectsOnStart and DisableObjects one and the
                // same empty array.
                scaler.EnableObjectsOnStart = scaler.DisableObjects = new GameObject[0];
            } },
        { "VignettePrefab", Vignette },
        { "galleryScreenPrefab", p =>
            {
                var gallery = p.AddComponent<Gallery>();
                // The photo image asset gets only an ImageLoaderComponent; no builder runs for it.
                gallery.PhotoImagePrefab = GameObject.Prefab("PhotoImagePrefab", typeof(ImageLoaderComponent));
                gallery.EmptyState = Child(p, "EmptyState");
                gallery.EmptyState.SetActive(false);
                gallery.TopMenu = Child(p, "TopMenu");
                Click(p, "TopMenu/BtnBack", gallery.ExitGallery);
                gallery.RightBtns = Child(p, "RightBtns");
                Click(p, "RightBtns/BtnShare", gallery.ShareSelectedPhoto);
                // The delete button only shows the validation HUD: its persistent call passes true
                // to ToggleValidationHUDVisibility.
                UnityEventTools.AddBoolPersistentListener(Click(p, "RightBtns/BtnDelete").onClick, gallery.ToggleValidationHUDVisibility, true);
                gallery.ValidationHUD = Child(p, "ValidationHUD");
                gallery.ValidationHUD.SetActive(false);
                // Yes gets two persistent calls, DeletePhoto and then
                // ToggleValidationHUDVisibility(false), in the order they are added, so the photo
                // is deleted before the HUD closes; No only closes it.
                UnityEventTools.AddBoolPersistentListener(Click(p, "ValidationHUD/BtnYes", gallery.DeletePhoto).onClick, gallery.ToggleValidationHUDVisibility, false);
                UnityEventTools.AddBoolPersistentListener(Click(p, "ValidationHUD/BtnNo").onClick, gallery.ToggleValidationHUDVisibility, false);
                gallery.BottomMenu = Child(p, "BottomMenu");
                // Swipe builds the handler with its two containers, and Set puts it into the
                // gallery's private swipeHandler field.
                Set(gallery, "swipeHandler", Swipe(p, "swipeHandler"));
                var carousel = Child<GalleryCarousel>(p, "BottomMenu/galleryCarousel");
                carousel.TitleBackground = Child<RawImage>(p, "BottomMenu/TitleBackground");
                carousel.Materials = new List<Material> { new Material() };
                // Thumbnails and date blocks are built prefabs of their own; Thumbnail is made the
                // same way as a props vignette.
                carousel.Thumbnail = Build("Thumbnail");
                carousel.GalleryDateBlock = Build("GalleryDateBlock");
                Set(gallery, "galleryCarousel", carousel);
            } },
        { "Thumbnail", Vignette },
        { "GalleryDateBlock", p =>
            {
                var block = p.AddComponent<GalleryDateBlock>();
                // The row of thumbnails is a plain child object with no components.
                Child(p, "Thumbnails");
                block.ColorBar = Child<RawImage>(p, "ColorBar");
                block.Date = Child<Text>(p, "Date");
            } },

        // Dancer profile.
        { "bigDancerCardPrefab", DancerCard },
        { "dancerProfileScreenPrefab", p => { Child(p, "Container"); Click<DancerProfileBackButtonScript>(p, "BtnBack", button => button.OnBackPressed); } },
        { "changeNameScreenPrefab", p =>
            {
                var screen = p.AddComponent<ChangeNameScreen>();
                screen.InputPlayerName = Child<InputField>(p, "InputPlayerName");
                screen.InputErrorText = Child<Text>(p, "InputErrorText");
                // The continue button is kept as a Button with no persistent call.
                screen.ContinueButton = Click(p, "ContinueButton");
            } },
        { "saveAndContinueButtonPrefab", p => p.AddComponent<Button>() },
        { "dancerProfileErrorPopup", p => { Click(p, "BtnQuit"); Click(p, "BtnRetry"); } },
        { "dancerProfileValidation", p => Click(p, "BtnOk") },
        { "DancerProfileFtue", Upsell },
        { "jdTVFtuePrefab", Upsell },
        { "genericUPlayUpsellPrefab", Upsell },
        { "uplayLoginPrefab", p =>
            {
                // The sign-in screen gets only bare input fields and buttons, with none of the
                // project's components and no persistent calls.
                Child(p, "InputField_Username", typeof(InputField));
                Child(p, "InputField_Passwd", typeof(InputField));
                Click(p, "btn_LogIn");
                Click(p, "Top Menu/Back");
            } },

        // The video channel and its player.
        { "jdTVScreenPrefab", p =>
            {
                var screen = p.AddComponent<JDTVScreenController>();
                // The SwipeHandler and its containers are made on the child, but the screen keeps
                // no field for it.
                Swipe(p, "SwipeHandler");
                screen.CategoriesContainer = Child(p, "CategoriesContainer");
                Click(p, "BtnQuit", screen.OnQuitButtonClicked);
                // The list, item and category prefabs are built here, so their own builders have
                // run before the screen's fields take them.
                screen.ListPrefab = Build("ListPrefab");
                screen.AutodanceItemPrefab = Build("AutodanceItemPrefab");
                screen.CategoryPrefab = Build("CategoryPrefab");
            } },
        { "CategoryPrefab", p =>
            {
                var category = p.AddComponent<CategoryUI>();
                // The category's Button is on its root, and a tap anywhere on it calls
                // OnCategoryClicked.
                Click(p, null, category.OnCategoryClicked);
                Child(p, "BarSelection");
                Child(p, "SquareSelection", typeof(Image));
                // The icon gets an ImageLoaderComponent beside its RawImage.
                category.Icon = Child<RawImage>(p, "Icon", typeof(ImageLoaderComponent));
                category.TextboxLabel = Child<Text>(p, "TextboxLabel");
            } },
        // The items are the only children of the list's content, which its layout places.
        { "ListPrefab", p =>
            {
                p.AddComponent<ScrollRect>();
                // ItemListController and JDTVLayoutGroup go on the same "Content" object, under
                // the ScrollRect on the root.
                var list = Child<ItemListController>(p, "Content", typeof(JDTVLayoutGroup));
                list.EmptyCategoryText = Child<Text>(p, "EmptyCategoryText");
                list.RefreshImg = Child(p, "RefreshImg");
                // The refresh image starts hidden.
                list.RefreshImg.SetActive(false);
            } },
        { "AutodanceItemPrefab", p =>
            {
                var item = p.AddComponent<ItemUI>();
                // The layout element sits on the item's root, beside ItemUI, while every other
                // part is built under "Content".
                p.AddComponent<JDTVLayoutElement>();
                // The item's first child: what the list switches off out of its cache window.
                var c = Child(p, "Content");
                // The player is on its surface, which the full screen panel takes.
                item.Player = Child(c, "Player", typeof(RawImage), typeof(VideoPlayer), typeof(Player)).GetComponent<Player>();
                // The player's output surface is the RawImage on its own object, added in the call
                // above.
                item.Player.OutputSurface = item.Player.GetComponent<RawImage>();
                // The player keeps a link back to the item that holds it.
                item.Player.ItemUI = item;
                // This Button is the fourth component on the Player object; tapping the video
                // surface calls OnSurfaceClicked.
                Click(c, "Player", item.Player.OnSurfaceClicked);
                item.LoadingGameObject = Child(c, "Loading", typeof(FadeGameObject));
                // The error image under Loading starts hidden; its Text is made just after.
                Child(c, "Loading/Error", typeof(RawImage)).SetActive(false);
                Child(c, "Loading/Error/Text", typeof(Text));
                item.BottomBarGameObject = Child(c, "BottomBar", typeof(FadeGameObject));
                item.Progress = Child<Slider>(c, "BottomBar/Progress");
                item.Position = Child<Text>(c, "BottomBar/Position");
                item.Duration = Child<Text>(c, "BottomBar/Duration");
                item.FullScreenButton = Child<UIFullScreenButton>(c, "BottomBar/FullScreen");
                Click(c, "BottomBar/FullScreen/Enter", item.OnFullScreenButtonClicked);
                Click(c, "BottomBar/FullScreen/Exit", item.OnExitFullScreenButtonClicked);
                // The play/pause object has UIPlayPause and FadeGameObject; its two children each
                // call one handler of the item.
                item.PlayPauseGameObject = Child(c, "PlayPause", typeof(UIPlayPause), typeof(FadeGameObject));
                Click(c, "PlayPause/Play", item.OnPlayButtonClicked);
                Click(c, "PlayPause/Pause", item.OnPauseButtonClicked);
                item.InteractionStopper = Child(c, "InteractionStopper");
                item.DetailsContainer = Child(c, "DetailsContainer");
                // details is reused: the first DetailsContentUI gets track name, artist and date,
                // and the one under DetailsContainerOfficial gets description and date.
                var details = Child<DetailsContentUI>(c, "DetailsContainer/Details");
                details.TrackName = Child<Text>(c, "DetailsContainer/Details/TrackName");
                details.Artist = Child<Text>(c, "DetailsContainer/Details/Artist");
                details.VideoDate = Child<Text>(c, "DetailsContainer/Details/VideoDate");
                item.DetailsContainerOfficial = Child(c, "DetailsContainerOfficial");
                details = Child<DetailsContentUI>(c, "DetailsContainerOfficial/Details");
                details.Description = Child<Text>(c, "DetailsContainerOfficial/Details/Description");
                details.VideoDate = Child<Text>(c, "DetailsContainerOfficial/Details/VideoDate");
                item.UserUi = Child<UserUI>(c, "UserUi");
                item.UserUi.Name = Child<Text>(c, "UserUi/Name");
                item.UserUi.AvatarSkinGameObject = Child(c, "UserUi/AvatarSkin");
                // Loader puts a RawImage and an ImageLoaderComponent at each avatar path.
                item.UserUi.Avatar = Loader(c, "UserUi/AvatarSkin/Avatar");
                item.UserUi.Skin = Loader(c, "UserUi/AvatarSkin/Skin");
                item.UserUi.FlagAvatar = Loader(c, "UserUi/AvatarSkin/FlagAvatar");
                item.UserUi.SimpleAvatarGameObject = Child(c, "UserUi/SimpleAvatar");
                item.UserUi.SimpleAvatar = Loader(c, "UserUi/SimpleAvatar/SimpleAvatar");
                item.UserUi.SimpleFlag = Loader(c, "UserUi/SimpleAvatar/SimpleFlag");
                item.OfficialInfoUi = Child<OfficialInfoUI>(c, "OfficialInfoUi");
                item.OfficialInfoUi.Title = Child<Text>(c, "OfficialInfoUi/Title");
                item.ExtraLayerFade = Child<FadeGameObject>(c, "ExtraLayer");
                item.DetailsButton = Child<ItemDetailsButton>(c, "ExtraLayer/DetailsButton");
                // Open and Close call the same handler, with true and false saved as the call's
                // argument.
                UnityEventTools.AddBoolPersistentListener(Click(c, "ExtraLayer/DetailsButton/Open").onClick, item.OnDetailsButtonClicked, true);
                UnityEventTools.AddBoolPersistentListener(Click(c, "ExtraLayer/DetailsButton/Close").onClick, item.OnDetailsButtonClicked, false);
                item.Views = Child(c, "ExtraLayer/Views");
                Child(c, "ExtraLayer/Views/ViewsNumber", typeof(Text));
                item.LikeNumber = Child<Text>(c, "ExtraLayer/LikeNumber");
                item.LikeImage = Child<RawImage>(c, "ExtraLayer/LikeButton");
                Click(c, "ExtraLayer/LikeButton", item.OnLikeClicked);
                // Share and report buttons are kept as objects; the like button is wired, but only
                // its image and count are kept.
                item.ShareButton = Click(c, "ExtraLayer/ShareButton", item.OnShareClicked).gameObject;
                item.ReportButton = Click(c, "ExtraLayer/ReportButton", item.OnReportClicked).gameObject;
            } },
    };

    // The prefab asset of that field.
    public static GameObject Build(string field)
    {
        // GameObject.Prefab gives the object for that name; when the dictionary has no builder for
        // it, the object comes back unchanged.
        var prefab = GameObject.Prefab(field);
        Action<GameObject> build;
        // A builder runs on each Build call, and any nested Build calls inside it finish before
        // the outer builder returns.
        if (Builders.TryGetValue(field, out build))
            build(prefab);
        return prefab;
    }

    // A button at that path (the object itself for null) whose click calls the handler, as the prefab file wires it.
    public static Button Click(GameObject parent, string path, UnityAction handler = null)
    {
        // An existing Button at the path is reused; otherwise Child<Button> walks the same path
        // again and adds one, so a second Click on that path finds the first Button.
        var button = Child(parent, path).GetComponent<Button>() ?? Child<Button>(parent, path);
        // With no handler the button keeps no persistent call, and a listener added later with
        // UnityEventTools lands on the same onClick.
        if (handler != null)
            UnityEventTools.AddPersistentListener(button.onClick, handler);
        return button;
    }

    // A button whose click calls a handler of the component beside it.
    private static T Click<T>(GameObject parent, string path, Func<T, UnityAction> handler) where T : Component
    {
        // The component is added before the Button, and handler(component) picks the method of
        // that instance, e.g. button => button.OpenPhoto gives that PhotoButton's OpenPhoto.
        var component = Child<T>(parent, path);
        Click(parent, path, handler(component));
        // The component is returned so callers can go on with it, as the welcome screen sets the
        // tag "Back" on its close button.
        return component;
    }

    // The object at that path under the parent (the parent itself for null), made where missing, with these components.
    private static GameObject Child(GameObject parent, string path, params Type[] components)
    {
        var transform = parent.transform;
        // A null path gives no names, so the loop ends at once and the parent itself gets the
        // components; "a/b" walks a, then b under it.
        foreach (var name in path == null ? new string[0] : path.Split('/'))
        {
            // Transform.Find with a single name looks only among direct children, which is why the
            // path is split and walked one step at a time.
            var next = transform.Find(name);
            if (next == null)
            {
                next = new GameObject(name).transform;
                // With false the new child keeps its local position, rotation and scale instead of
                // its world values.
                next.SetParent(transform, false);
            }
            transform = next;
        }
        // The components are added even when the object already existed, so asking twice for the
        // same type gives it twice.
        return Add(transform.gameObject, components);
    }

    private static T Child<T>(GameObject parent, string path, params Type[] more) where T : Component
    {
        // T is added first, so GetComponent<T> below finds it, or an earlier T if the object
        // already had one.
        var child = Child(parent, path, typeof(T));
        Add(child, more);
        return child.GetComponent<T>();
    }

    private static GameObject Add(GameObject go, params Type[] components)
    {
        // Components are added in the order given.
        foreach (var type in components)
            go.AddComponent(type);
        return go;
    }

    // An image that the code loads by its URL.
    private static RawImage Loader(GameObject parent, string path)
    {
        // An ImageLoaderComponent goes beside the RawImage, and the RawImage is what the caller
        // gets back.
        return Child<RawImage>(parent, path, typeof(ImageLoaderComponent));
    }

    // A private [SerializeField] field, as the prefab file sets it.
    private static void Set(object component, string field, object value)
    {
        // GetField with NonPublic and Instance finds only fields declared on the component's own
        // type, not private fields of a base class; if it finds none, SetValue is called on null
        // and throws.
        component.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(component, value);
    }

    /// <summary>
    /// A console entry of the wizard's list: a Button on the root with IP, console name and icon
    /// children; the variant with a game adds a GameName text.
    /// </summary>
    private static void ConsoleButton(GameObject p)
    {
        p.AddComponent<Button>();
        Child(p, "IP", typeof(Text));
        Child(p, "ConsoleName", typeof(Text));
        Child(p, "ConsoleIcon", typeof(Image));
    }

    // The card of the dancer profile: name, avatar, skin and flag.
    private static void DancerCard(GameObject p)
    {
        var card = p.AddComponent<DancerProfileDataSetter>();
        card.PlayerNameTextbox = Child<Text>(p, "PlayerNameTextbox");
        // The card's fields take GameObjects, so the RawImage that Loader returns is turned into
        // its object.
        card.PlayerAvatar = Loader(p, "PlayerAvatar").gameObject;
        // SkinAndFlag is made first here, and the skin and flag paths then land under it.
        card.SkinAndFlag = Child(p, "SkinAndFlag");
        card.PlayerSkin = Loader(p, "SkinAndFlag/PlayerSkin").gameObject;
        card.PlayerFlag = Loader(p, "SkinAndFlag/PlayerFlag").gameObject;
    }

    // The console's dancer: the name, colour and avatar of its profile message.
    private static void Dancer(GameObject p)
    {
        var name = Child<PlayerPrefNameScript>(p, "Name");
        name.customComponent = name.GetComponent<Text>();
        // The Image and the PlayerPrefColorScript sit on one object, and the script's
        // customComponent points at that Image.
        var color = Child<Image>(p, "Color", typeof(PlayerPrefColorScript));
        color.GetComponent<PlayerPrefColorScript>().customComponent = color;
        // The avatar object gets only PlayerPrefImageScript.
        Child(p, "Avatar", typeof(PlayerPrefImageScript));
    }

    private static void SimpleButton(GameObject p)
    {
        // SimpleButtonScript and its Button both go on the root; a click calls Press, which drops
        // shortcut presses while ShortcutModel.enabled is false and otherwise raises OnPress with
        // the button's command.
        Click(p, null, p.AddComponent<SimpleButtonScript>().Press);
        Child(p, "Text", typeof(Text));
    }

    private static void Vignette(GameObject p)
    {
        // Add returns the root, so both the Button and VignetteFeedback sit on it and the feedback
        // component is fetched from there.
        var feedback = Add(p, typeof(Button), typeof(VignetteFeedback)).GetComponent<VignetteFeedback>();
        feedback.PhotoMiniature = Loader(p, "PhotoMiniature");
        feedback.FeedbackSelection = Child(p, "FeedbackSelection");
    }

    private static SwipeHandler Swipe(GameObject p, string path)
    {
        var swipe = Child<SwipeHandler>(p, path);
        // The containers are made under the handler's own path, e.g.
        // "swipeHandler/BottomContainer" in the gallery; the top container also gets a RawImage.
        swipe.BottomContainer = Child(p, path + "/BottomContainer");
        swipe.TopContainer = Child(p, path + "/TopContainer", typeof(RawImage));
        return swipe;
    }

    // A sign-in upsell: OK signs in, close (which the code tags "Back") gives up.
    private static void Upsell(GameObject p)
    {
        // The CanvasGroup is on the root; BtnOk and BtnClose are the only children made, both
        // plain buttons with no persistent calls.
        p.AddComponent<CanvasGroup>();
        Click(p, "BtnOk");
        Click(p, "BtnClose");
    }
}
