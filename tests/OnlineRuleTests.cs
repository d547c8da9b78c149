/*
 * Tests of the rules under the online jobs: ServiceLocator's URLs, CountryDatabase,
 * ChangeNameScreen's name check, DancerProfileCarouselModelBuilder, and JDTVModel parsing.
 * ServiceLocator is fed an Engine fake that answers each request at once with status 200 and a
 * body picked by URL. The tests that change a shared singleton or static value restore it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanmeRo.DancerProfile;
using LanmeRo.JDTV;
using LanmeRo.Localization;
using LightJSON;
using UnityEngine;
using UnityEngine.UI;
using uPromise;
using Xunit;

// The rules the online jobs rest on: the locator's addresses, countries, the dancer name, the items a dancer may
// pick, and the JDTV models.
public class OnlineRuleTests
{
    // Answers each request with the body that the function gives for its address.
    private class Engine : IHttpEngine
    {
        /// <summary>
        /// Every requested URL in request order, repeats included.
        /// </summary>
        public readonly List<string> Asked = new List<string>();
        /// <summary>
        /// Picks the JSON body from the request URL.
        /// </summary>
        public Func<string, string> Body;

        public Promise<HttpResponse> Execute(HttpRequest request)
        {
            Asked.Add(request.Url);
            var deferred = new Deferred<HttpResponse>();
            // Status 200 even when the body is an error, as in the case with no env.
            deferred.Resolve(new HttpResponse { StatusCode = 200, Body = JSON.Parse(Body(request.Url)) });
            return deferred.Promise;
        }
    }

    [Fact]
    public void TheLocatorPrefixesTheHostWithTheEnvironmentAndTakesTheEntityOfItsServer()
    {
        AppScene.Ensure();
        // A static value shared by the whole run, saved here and put back in the finally block.
        var servicesUrl = ServiceLocator.ServicesUrl;
        ServiceLocator.ServicesUrl = "https://public-services.example/";
        try
        {
            var entities = "{\"entities\":[{\"name\":\"other\",\"obj\":{\"url\":\"https://other.example\"}},{\"name\":\"default\",\"obj\":{\"url\":\"https://jmcs.example\"}}]}";
            // An answer without env (as an error status gives) and an unknown env mean Prod.
            foreach (var (redirection, prefix) in new[] { ("{\"env\":\"Dev\"}", "dev-"), ("{\"env\":\"Uat\"}", "uat-"), ("{\"env\":\"Cert2\"}", "cert2-"),
                ("{\"env\":\"Prod\"}", ""), ("{\"env\":\"Staging\"}", ""), ("{\"error\":\"not found\"}", "") })
            {
                // The redirection request gets the env answer, every other request gets the entity
                // list.
                var engine = new Engine { Body = url => url.Contains("/redirection/") ? redirection : entities };
                // The last argument names the entity whose URL becomes the JMCS host, "default"
                // here, which is the second entry.
                var locator = new ServiceLocator(engine, "app", "space", "1.0", "default");
                string us = null, jmcs = null;
                locator.BuildUbiservicesRequest(2, "/profiles").Then(request => us = request.Url);
                locator.BuildJmcsRequest("songdb", 1, "/songs").Then(request => jmcs = request.Url);
                Assert.True(PlayerLoop.Run(() => us != null && jmcs != null, 5));
                Assert.Equal("https://" + prefix + "public-services.example/v2/profiles", us);
                Assert.Equal("https://jmcs.example/songdb/v1/songs", jmcs);
                // The redirection is asked of the unprefixed host, and the entities of the
                // prefixed one.
                Assert.Equal(new[] { "https://public-services.example/v2/applications/app/redirection/1.0", "https://" + prefix + "public-services.example/v2/spaces/space/entities" },
                    engine.Asked.Distinct());
            }

            // No entity in the list is named staging.
            var unnamed = new ServiceLocator(new Engine { Body = url => url.Contains("/redirection/") ? "{}" : entities }, "app", "space", "1.0", "staging");
            Assert.True(OnlineRun.Settles(unnamed.BuildJmcsRequest("songdb", 1, "/songs"), false));
        }
        finally
        {
            ServiceLocator.ServicesUrl = servicesUrl;
        }
    }

    [Fact]
    public void CountryCodesAndIdsMapBothWaysAndUnknownOnesFallBackToValdemex()
    {
        // Every entry's code leads back to its own key.
        Assert.All(CountryDatabase.Countries, country => Assert.Equal(country.Key, CountryDatabase.FindCountryCode(country.Value.Code)));
        Assert.Equal(8399, CountryDatabase.FindCountryCode("FR"));
        // The lookup is case-sensitive: lowercase "fr" gets the fallback id 9627, as null does.
        Assert.Equal(9627, CountryDatabase.FindCountryCode("fr"));
        Assert.Equal(9627, CountryDatabase.FindCountryCode(null));
        Assert.Equal("local://Flags/FR", CountryDatabase.GetFlagUri(8399));
        Assert.Equal("local://Flags/VALLARA", CountryDatabase.GetFlagUri(8516));
        // An id that is not in the database gives an empty flag URI.
        Assert.Equal(string.Empty, CountryDatabase.GetFlagUri(1));
    }

    [Fact]
    public void TheNameRuleRefusesEmptyLongAndNonAsciiNamesAndKeepsAValidOneTrimmed()
    {
        AppScene.Ensure();
        var manager = DancerProfileManager.Instance;
        var edition = manager.EditionInfo;
        var screenObject = new GameObject("changeName");
        // Built by hand on a bare GameObject, so its error text and Continue button are assigned
        // here.
        var screen = screenObject.AddComponent<ChangeNameScreen>();
        screen.InputErrorText = screenObject.AddComponent<Text>();
        screen.ContinueButton = new GameObject("continue", typeof(Button)).GetComponent<Button>();
        try
        {
            manager.EditionInfo.PlayerName = "Before";
            // Whitespace only gives 13838, 17 characters give 13840, and é or a tab give 13841.
            foreach (var (name, error) in new[] { ("  ", 13838), (new string('a', 17), 13840), ("Zoé", 13841), ("Tab\tName", 13841) })
            {
                screen.VerifyPlayerNameInput(name);
                Assert.Equal(LocalizationManager.Instance.GetLocalizedString(error, null), screen.InputErrorText.text);
                Assert.False(screen.ContinueButton.interactable);
                // A refused name leaves the stored name unchanged and the Continue button
                // disabled.
                Assert.Equal("Before", manager.EditionInfo.PlayerName);
            }
            // Outer spaces are trimmed, and the 16 characters left, with an inner space and
            // punctuation, are accepted.
            screen.VerifyPlayerNameInput(" A-Z_0 {~}!@#$%^& ");
            Assert.Equal("A-Z_0 {~}!@#$%^&", manager.EditionInfo.PlayerName);
            Assert.Equal(string.Empty, screen.InputErrorText.text);
            Assert.True(screen.ContinueButton.interactable);
        }
        finally
        {
            manager.EditionInfo = edition;
            UnityEngine.Object.Destroy(screenObject);
            UnityEngine.Object.Destroy(screen.ContinueButton.gameObject);
        }
    }

    [Fact]
    public void APickRowShowsTheUnlockedTheOwnedAndTheCurrentItemsSortedAsAskedAndEmptyRowsGo()
    {
        AppScene.Ensure();
        Func<int, int, int, string> avatar = (id, status, mojo) =>
            "\"" + id + "\":{\"status\":" + status + ",\"unlockType\":0,\"jdVersion\":1999,\"mojoPrice\":" + mojo + ",\"url\":\"a" + id + "\"}";
        // 9105 has status 3, 9104 status 2, 9102 and 9101 status 1, and 9106 status 1 with
        // unlockType 1.
        CustomizableItemDatabase.Instance.Setup(JSON.Parse("{\"avatars\":{" + string.Join(",", avatar(9105, 3, 40), avatar(9102, 1, 60), avatar(9101, 1, 30), avatar(9104, 2, 20))
            + ",\"9106\":{\"status\":1,\"unlockType\":1,\"jdVersion\":1999,\"mojoPrice\":0,\"url\":\"a9106\"}},\"skins\":{}}"));
        Func<string, int, int, string> row = (title, sortBy, lockType) =>
            "{\"title\":\"" + title + "\",\"items\":[{\"offlineRequest\":{\"itemType\":0,\"sortBy\":" + sortBy + ",\"jdVersion\":1999,\"lockType\":" + lockType + "}}]}";
        var info = DancerProfileManager.Instance.DancerInfo;
        var current = info.AvatarId;
        // Matches the current id passed to BuildModel; put back in the finally block.
        info.AvatarId = 9104;
        try
        {
            var builder = new DancerProfileCarouselModelBuilder();
            // A row with lockType 1, one sorted by id (sortBy 0) and one sorted by mojo price
            // (sortBy 1); 9102 is the only owned item.
            var model = builder.BuildModel(JSON.Parse("{\"categories\":[" + string.Join(",", row("locked", 0, 1), row("by id", 0, 0), row("by mojo", 1, 0)) + "]}"),
                new HashSet<int> { 9102 }, 9104);

            // The lockType 1 row is left out, having no items.
            Assert.Equal(new[] { "by id", "by mojo" }, model.Rows.Select(r => r.Title));
            // 9101 and 9106 are not shown; 9102 is owned and 9104 is current.
            Assert.Equal(new[] { "a9102", "a9104", "a9105" }, model.Rows[0].Items.Select(i => i.ImageURI));
            // Sorted by price, 20, 40 then 60.
            Assert.Equal(new[] { "a9104", "a9105", "a9102" }, model.Rows[1].Items.Select(i => i.ImageURI));
            // Row 1, item 0 is where the current avatar sits in the mojo row.
            Assert.Equal((1, 0), (builder.InitialRowIndex, builder.InitialItemIndex));
        }
        finally
        {
            info.AvatarId = current;
        }
    }

    [Fact]
    public void AJdtvModelTakesItsTypeVideoCountsDancerAndDateFromItsComponents()
    {
        AppScene.Ensure();
        // The 4 passed here becomes the model's Id.
        Func<string, JDTVModel> parse = components => JDTVModel.CreateFromJSON(JSON.Parse("{\"components\":[" + components + "]}"), 4);

        // comVideo true makes it the VALDEMEX_VIDEOS type; the video and preview URLs come from
        // the content entries.
        var official = parse("{\"__class\":\"JD_CarouselContentComponent_Autodance\",\"ugcId\":\"u1\",\"comVideo\":true,\"title\":\"T\",\"description\":\"D\","
            + "\"views\":3,\"likes\":2,\"like\":true,\"time\":86400,\"content\":{\"autodance.mp4\":{\"url\":\"v\"},\"autodance_t0_m1.jpg\":{\"url\":\"p\"}}}");
        Assert.Equal((4, "u1", JDTVModel.VALDEMEX_VIDEOS, "", ""), (official.Id, official.UgcId, official.VideoType, official.TrackName, official.ShareUrl));
        Assert.Equal(("T", "D", "v", "p"), (official.OfficialInfo.Title, official.OfficialInfo.Description, official.VideoUrl, official.PreviewImageUrl));
        Assert.Equal((3, 2, true), (official.ViewsNumber, official.LikeNumber, official.Liked));
        // A time of 86400 seconds gives one day after the Unix epoch.
        Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), official.VideoDate.ToUniversalTime());

        // A song missing from the song database leaves no track name.
        var community = parse("{\"__class\":\"JD_CarouselContentComponent_Autodance\",\"ugcId\":\"u2\"},"
            + "{\"__class\":\"JD_CarouselContentComponent_Dancer\",\"profileId\":\"p\",\"name\":\"N\"},{\"__class\":\"JD_CarouselContentComponent_Song\",\"mapName\":\"Unknown\"}");
        // Without comVideo the type is AUTODANCE, and the share URL ends with the ugcId.
        Assert.Equal((JDTVModel.AUTODANCE, "http://videos.example/share/?communityvideo=137-u2", null), (community.VideoType, community.ShareUrl, community.TrackName));
        // The dancer has no country or avatar, so the default flag and the loading avatar are
        // used.
        Assert.Equal(("p", "N", "local://Flags/VALLARA", "local://DancerProfile/avatar_loading"), (community.User.Id, community.User.Name, community.User.FlagUrl, community.User.AvatarUrl));

        var machine = parse("{\"__class\":\"JD_CarouselContentComponent_JDM\",\"ugcId\":\"u3\",\"ugcNumber\":\"12\"}");
        var name = LocalizationManager.Instance.GetLocalizedString(13114, new Dictionary<string, string> { { "UGC_NUMBER", "12" } });
        // A JDM video's track name is string 13114 with the UGC number filled in.
        Assert.Equal((JDTVModel.JDMACHINE, name, "u3"), (machine.VideoType, machine.TrackName, machine.UgcId));
    }
}
