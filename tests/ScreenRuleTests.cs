/*
 * Tests, on the shared scene that ScreenScene prepares, the rules that screens lean on. It covers
 * how JSONParseHelper reads a console page and what it falls back to on an empty object. It covers
 * how StringProcessor cleans and formats text and numbers. It covers which recap parts
 * UIBuilderScript.BuildGenericScreen builds for each recap type, and how AudioManagerScript picks
 * a clip in each play mode. The recap and sound tests build real objects in the scene, so they
 * rely on the base constructor having finished the boot sequence and cleared the popup layers
 * first. Sounds go through a static cache keyed by id, so each id is registered with the audio
 * manager once per test process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanmeRo;
using LanmeRo.Audio;
using LanmeRo.Misc;
using LightJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the screens' jobs rest on: the readings of the console's messages, the text helpers, the recap a
// screen gets, and the sound modes.
public class ScreenRuleTests : ScreenScene
{
    /// <summary>
    /// A command nested as an escaped string inside the page. After the page is parsed it is still
    /// text, yet the helper's result stringifies to the unescaped object, so the default action
    /// command comes back parsed and not as a string.
    /// </summary>
    private const string Start = "{\\\"root\\\":{\\\"__class\\\":\\\"JD_StartGame_PhoneCommandData\\\"}}";

    [Fact]
    public void JSONParseHelperReadsTheConsoleMessagesAndTheirDefaults()
    {
        // Shaped as LegacyMessageTranslator's lobby page; numbers stand for booleans.
        var page = JSON.Parse("{\"__class\":\"JD_PhoneUiSetupData\",\"isPopup\":1," +
            "\"inputSetup\":{\"__class\":\"InputSetup_ConsoleCommandData\",\"isEnabled\":1,\"applyOnPopup\":0,\"carouselPosSetup\":{\"rowIndex\":2,\"itemIndex\":3,\"actionIndex\":1}}," +
            "\"disabledSetup\":{\"__class\":\"JD_DisabledScreenPhoneUiData\",\"displayText\":\"Wait\"}," +
            "\"setupData\":{\"__class\":\"JD_PhoneUiData\",\"lobbySetup\":{\"coaches\":[{},{}],\"startButton\":{\"actions\":[{\"title\":\"Go\",\"command\":\"" + Start + "\"}]}}}}");
        // inputSetup is read straight off the page, while the lobby is reached through
        // GetSetupData. Both ways into a page are checked.
        var input = page.GetField("inputSetup");
        var lobby = JSONParseHelper.GetSetupData(page).GetField("lobbySetup");
        Assert.Equal("Wait", JSONParseHelper.GetDisabledSetup(page).GetFieldAsString("displayText"));
        Assert.True(JSONParseHelper.IsPopup(page));
        Assert.True(JSONParseHelper.InputSetupEnabled(input));
        Assert.False(JSONParseHelper.ApplyOnPopup(input));
        // The three preselection readers are compared as one tuple: 2, 3 and 1 must come from
        // rowIndex, itemIndex and actionIndex in that order.
        Assert.Equal((2, 3, 1), (JSONParseHelper.GetPreselectedRow(input), JSONParseHelper.GetPreselectedItem(input), JSONParseHelper.GetPreselectedAction(input)));
        Assert.Equal(2, JSONParseHelper.GetCoaches(lobby).Count);
        // GetStartButton feeds both GetDefaultActionCommand and GetActions, so one button node
        // yields both its parsed command and its titled actions.
        var start = JSONParseHelper.GetDefaultActionCommand(JSONParseHelper.GetStartButton(lobby));
        Assert.Equal("{\"root\":{\"__class\":\"JD_StartGame_PhoneCommandData\"}}", JSON.Stringify(start));
        Assert.Equal("Go", JSONParseHelper.GetActions(JSONParseHelper.GetStartButton(lobby)).Single().title);

        // An empty object checks the fallback of each reader, which differs from reader to reader:
        // null, an empty node or list, false for flags, and 0 for an index.
        var empty = JSON.Parse("{}");
        Assert.Null(JSONParseHelper.GetSetupData(empty));
        // Unlike GetSetupData, GetDisabledSetup gives an empty node rather than null on a missing
        // field, so its children can be read without a null check.
        Assert.Empty(JSONParseHelper.GetDisabledSetup(empty).Children);
        Assert.False(JSONParseHelper.IsPopup(empty) || JSONParseHelper.InputSetupEnabled(empty) || JSONParseHelper.ApplyOnPopup(empty));
        Assert.Equal(0, JSONParseHelper.GetPreselectedAction(empty));
        Assert.Empty(JSONParseHelper.GetCoaches(empty));
        Assert.Null(JSONParseHelper.GetStartButton(empty));
        Assert.Null(JSONParseHelper.GetDefaultActionCommand(empty));
        // An ItemAction built from an object with no command field keeps a null command.
        Assert.Null(new ItemAction(empty).command);

        // The actions line shows when some action has a title besides its markers.
        Func<string, bool> visible = title => JSONParseHelper.HasVisibleActions(JSON.Parse("{\"rows\":[{\"items\":[{\"actions\":[{\"title\":\"" + title + "\"}]}]}]}"));
        // A title that is only an icon marker and a space counts as no visible title; one word
        // after the marker makes the actions line show.
        Assert.False(visible("[icon:GEN-VALIDATE] "));
        Assert.True(visible("[icon:GEN-VALIDATE] Dance"));
    }

    [Fact]
    public void StringProcessorDropsMarkersFillsValuesCutsWithEllipsisAndFormatsNumbersRanksAndDates()
    {
        // Icon and colour markers are dropped along with the space after them, while a bracket
        // with no name-and-colon form is kept as written.
        Assert.Equal("Send", StringProcessor.removeMarkers("[icon:GEN-VALIDATE] Send"));
        Assert.Equal("Gold text", StringProcessor.removeMarkers("[C:Ffffe400]Gold text[C:]"));
        Assert.Equal("Only [a-zA-Z0-9]", StringProcessor.removeMarkers("Only [a-zA-Z0-9]"));
        // Only known variable names are filled in; an unknown one such as X stays in its marker
        // form rather than being blanked.
        Assert.Equal("Wii U, [var:X]", StringProcessor.formatCustomizableString("[var:PLATFORM], [var:X]", new Dictionary<string, string> { { "PLATFORM", "Wii U" } }));

        // With font size 10, a width of 55 holds the whole text while 40 does not, and the cut
        // text ends in three dots.
        var style = new GUIStyle { fontSize = 10 };
        Assert.Equal("Hello world", StringProcessor.applyEllipsis("Hello world", style, 55));
        Assert.Equal("Hello...", StringProcessor.applyEllipsis("Hello world", style, 40));

        // Scores get a comma thousands separator; calories keep one decimal, so 12.345 gives 12.3.
        Assert.Equal("12,345", StringProcessor.formatScore(12345));
        Assert.Equal("12.3", StringProcessor.formatCalories(12.345));
        // 11, 12 and 13 take "th" even though they end in 1, 2 and 3, and 111 does too because its
        // last two digits are 11, while 21 takes "st".
        Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st", "100th", "111th" },
            new[] { 1, 2, 3, 4, 11, 12, 13, 21, 100, 111 }.Select(StringProcessor.makeRankString));
        // Each offset is in minutes before now. 5.5 shows 5 minutes, 190 shows 3 hours, 3 days and
        // 1 minute show 3 days, 10 days show 1 week, 70 days show 2 months, and 800 days show 2
        // years.
        Assert.Equal(new[] { "5 minute(s) ago", "3 hour(s) ago", "3 day(s) ago", "1 week(s) ago", "2 month(s) ago", "2 year(s) ago" },
            new[] { 5.5, 190, 3 * 1440 + 1, 10 * 1440, 70 * 1440, 800 * 1440 }.Select(minutes => StringProcessor.getLocalizedDateDifference(DateTime.Now.AddMinutes(-minutes))));
    }

    [Fact]
    public void AScreenGetsTheRecapOfItsTypeOrItsTextInstead()
    {
        // Each key is the inside of recapSetup, and each value is the part names expected in
        // hierarchy order. A display text wins over the data and shows the waiting panel with its
        // markers dropped. Seven stars show five super stars and their text image. An unknown type
        // builds nothing under the screen.
        var cases = new Dictionary<string, string>
        {
            { "\"recapType\":\"rival\",\"recapDisplayText\":\"[icon:X] Well done\",\"recapData\":{\"stars\":3}", "container waitingPanel displayText=Well done BG(off)" },
            { "\"recapType\":\"rival\",\"recapData\":{\"stars\":3,\"songScore\":12345}", "container recapDancer score=12,345 starsContainer simpleStar simpleStar simpleStar" },
            { "\"recapType\":\"wdf\",\"recapData\":{\"stars\":7,\"songScore\":0}", "container recapDancer score=0 starsContainer superStar superStar superStar superStar superStar superStarTextImage" },
            { "\"recapType\":\"coop\",\"recapData\":{\"diamonds\":2}", "container recapDancer jewelsContainer jewelPrefabs0(Clone) jewelPrefabs1(Clone)" },
            { "\"recapType\":\"quest\",\"recapData\":{\"questTotalPoints\":1200,\"questRank\":2}", "container recapDancer questRecap Points=1,200 RankValue=2nd" },
            { "\"recapType\":\"sweat\",\"recapData\":{\"stars\":1,\"songCalories\":12.34,\"playlistCalories\":0}", "container recapDancer starsContainer simpleStar sweatRecap SongScoreValue=12.3 Playlist(off) PlaylistScoreValue=0.0" },
            { "\"recapType\":\"challenger\",\"recapData\":{\"stars\":0,\"songScore\":10,\"challengeVictory\":1}", "container recapDancer score=10 starsContainer wvcRecap=You win!" },
            { "\"recapType\":\"showtime\",\"recapData\":{\"microphones\":2}", "container recapDancer karaokeContainer micro micro" },
            { "\"recapType\":\"danceMachine\"", "container recapDancer" },
            { "\"recapType\":\"unknown\",\"recapData\":{\"stars\":3}", "" },
        };
        foreach (var recap in cases)
        {
            var screen = Builder.BuildGenericScreen(JSON.Parse("{\"__class\":\"JD_PhoneUiData\",\"recapSetup\":{" + recap.Key + "}}"));
            // Inactive parts are included, Skip(1) drops the screen root, and the direct children
            // of the dancer prefab are left out, so only the recap parts built onto it are listed.
            var parts = screen.GetComponentsInChildren<Transform>(true).Skip(1).Where(part => part.parent.name != "recapDancerPrefab(Clone)").Select(part =>
            {
                var text = part.GetComponent<Text>();
                // The Prefab(Clone) suffix is removed, inactive parts get "(off)", and text parts
                // get their text. A part named jewelPrefabs0(Clone) keeps its whole name because
                // "Prefabs0(Clone)" does not contain the suffix.
                return part.name.Replace("Prefab(Clone)", "") + (part.gameObject.activeSelf ? "" : "(off)") + (text != null ? "=" + text.text : "");
            });
            Assert.Equal(recap.Value, string.Join(" ", parts));
            // Each built screen is destroyed, so screens from one case do not stay in the shared
            // scene.
            UnityEngine.Object.Destroy(screen);
        }
    }

    /// <summary>
    /// Keyed by sound id and static, so the same id is never registered a second time by a later
    /// run of the test.
    /// </summary>
    private static readonly Dictionary<int, AudioSource> Sounds = new Dictionary<int, AudioSource>();

    // A sound as the scene file holds one, with several clips in a play mode (the start's have one clip each): an
    // AudioClipScript under the audio manager, which registers it when it starts.
    private static AudioSource Sound(int id, AudioManagerScript.PlayMode mode, bool vibrate, params string[] clips)
    {
        // A second call with the same id skips building and returns the source cached by the first
        // call.
        if (!Sounds.ContainsKey(id))
        {
            var sound = new GameObject("sound " + id);
            // Kept inactive while its fields are set, so the clip script's callbacks do not run on
            // an unset script.
            sound.SetActive(false);
            var script = sound.AddComponent<AudioClipScript>();
            script.soundID = id;
            script.playMode = mode;
            script.vibrate = vibrate;
            script.audioClipList = clips.Select(clip => new AudioClip { name = clip }).ToList();
            // Parented under the audio manager, where the manager finds its clips, with
            // worldPositionStays false so the local transform is kept.
            sound.transform.SetParent(AudioManagerScript.Instance.transform, false);
            sound.SetActive(true);
            // One frame lets the script start and register the sound before any Play call.
            PlayerLoop.RunFrame();
            // This is the source the manager plays into; after each Play, the test reads which
            // clip it holds.
            Sounds[id] = sound.GetComponent<AudioSource>();
        }
        return Sounds[id];
    }

    [Fact]
    public void AudioManagerPlaysTheFirstARandomAShuffledOrTheNextClipAndVibratesIfAsked()
    {
        var first = Sound(9001, AudioManagerScript.PlayMode.First, true, "a", "b", "c");
        var random = Sound(9002, AudioManagerScript.PlayMode.Random, false, "a", "b", "c");
        var shuffle = Sound(9003, AudioManagerScript.PlayMode.Shuffle, false, "a", "b", "c");
        var sequence = Sound(9004, AudioManagerScript.PlayMode.Sequence, false, "a", "b", "c");
        var single = Sound(9005, AudioManagerScript.PlayMode.Random, false, "only");
        // Plays the id the given number of times and records the clip name after each call, so the
        // array is the sequence of chosen clips.
        Func<int, AudioSource, int, string[]> play = (id, source, times) => Enumerable.Range(0, times).Select(i =>
        {
            AudioManagerScript.Instance.Play(id);
            return source.clip.name;
        }).ToArray();

        // First mode picks clip "a" on every call.
        Assert.Equal(new[] { "a", "a", "a" }, play(9001, first, 3));
        // Sequence mode goes through the list in order and wraps, so the fourth play is "a" again.
        Assert.Equal(new[] { "a", "b", "c", "a" }, play(9004, sequence, 4));
        var shuffled = play(9003, shuffle, 6);
        // Shuffle mode plays each clip once in every block of three, in any order, before one
        // repeats.
        Assert.Equal(new[] { "a", "b", "c" }, shuffled.Take(3).OrderBy(c => c));
        Assert.Equal(new[] { "a", "b", "c" }, shuffled.Skip(3).OrderBy(c => c));
        // Over 40 plays, Random mode stays within the three clips and picks more than one of them.
        var picked = play(9002, random, 40);
        Assert.Subset(new HashSet<string> { "a", "b", "c" }, picked.ToHashSet());
        Assert.True(picked.Distinct().Count() > 1);
        Assert.Equal(new[] { "only", "only" }, play(9005, single, 2));

        // Only the first sound was made with vibrate on, so only its play prints the vibrate call;
        // an unregistered id prints nothing at all.
        Assert.Contains("Handheld.Vibrate", Output(() => AudioManagerScript.Instance.Play(9001)));
        Assert.DoesNotContain("Handheld.Vibrate", Output(() => AudioManagerScript.Instance.Play(9004)));
        Assert.Equal(string.Empty, Output(() => AudioManagerScript.Instance.Play(9999)));
    }
}
