/*
 * Builds one video entry from a JSON object whose "components" array holds parts tagged by
 * "__class". The autodance part supplies the ids, media links, counts, like state, date and type.
 * A JDM part sets its own type and localized title and then reuses the autodance handling, while
 * dancer and song parts add the user and the title and artist. Components of any other class are
 * ignored.
 */
using LanmeRo;
using LanmeRo.Localization;
using LightJSON;
using System;
using System.Collections.Generic;

namespace LanmeRo
{

namespace JDTV
{

public class JDTVModel {

	public const string VALDEMEX_VIDEOS = "valdemexVideos";
	public const string AUTODANCE = "autodance";
	public const string JDMACHINE = "dancemachine";

	public int SessionViewCount;
	public bool Viewed;

	public int Id { get; private set; }
	public string UgcId { get; private set; }
	public string TrackName { get; private set; }
	public string Artist { get; private set; }
	public string VideoUrl { get; private set; }
	public string PreviewImageUrl { get; private set; }
	public string ShareUrl { get; private set; }
	public int ViewsNumber { get; private set; }
	public int LikeNumber { get; private set; }
	public bool Liked { get; set; }
	public DateTime VideoDate { get; private set; }
	public UserModel User { get; private set; }
	public OfficialInfoModel OfficialInfo { get; private set; }
	public string VideoType { get; private set; }

	public static JDTVModel CreateFromJSON(JSON json, int index)
	{
		JDTVModel model = new JDTVModel();

		// Id is the caller's index, not a server id; ItemListController matches cached models by
		// it.
		model.Id = index;

		foreach (JSON component in json.GetFieldAsArray("components"))
		{
			string type = component.GetFieldAsString("__class", string.Empty);
			switch (type)
			{
				case "JD_CarouselContentComponent_JDM":
				{
					Dictionary<string, string> Data = new Dictionary<string, string>();
					Data.Add("UGC_NUMBER", component.GetFieldAsString("ugcNumber", string.Empty));
					model.TrackName = LocalizationManager.Instance.GetLocalizedString(13114, Data);
					model.VideoType = JDMACHINE;
				}goto case "JD_CarouselContentComponent_Autodance";
				case "JD_CarouselContentComponent_Autodance":
				{
					model.UgcId = component.GetFieldAsString("ugcId", string.Empty);

					//get video url
					model.VideoUrl = component.GetFieldAsObject("content").GetFieldAsObject("autodance.mp4").GetFieldAsString("url", string.Empty);
					model.PreviewImageUrl = component.GetFieldAsObject("content").GetFieldAsObject("autodance_t0_m1.jpg").GetFieldAsString("url", string.Empty);

					model.ViewsNumber = (int)(component.GetFieldAsNumber("views", 0));
					model.LikeNumber = (int)(component.GetFieldAsNumber("likes", 0));
					model.Liked = component.GetFieldAsBool("like", false);
					if (model.VideoType == null)
					{
						if (component.GetFieldAsBool("comVideo", false))
						{
							model.VideoType = VALDEMEX_VIDEOS;
						}
						else
						{
							model.VideoType = AUTODANCE;
						}
					}

					double time = component.GetFieldAsNumber("time", 0);
					// time holds seconds since the Unix epoch, read as UTC and converted to local
					// time.
					model.VideoDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time).ToLocalTime();
					// Official videos get no track name and an empty share link, so OnShareClicked
					// does nothing for them.
					if (model.VideoType == VALDEMEX_VIDEOS)
					{
						model.TrackName = string.Empty;
						model.ShareUrl = string.Empty;

						model.OfficialInfo = OfficialInfoModel.CreateFromJSON(component);
					}
					else
					{
						// Other videos share a fixed link that carries the UgcId.
						model.ShareUrl = "http://videos.example/share/?communityvideo=137-" + model.UgcId;
					}

					break;
				}
				case "JD_CarouselContentComponent_Dancer":
				{
					model.User = UserModel.CreateFromJSON(component);
					break;
				}
				// Component order matters: a Song part placed after an autodance or JDM part
				// replaces its TrackName, and one placed before it is overwritten; Artist comes
				// only from here.
				case "JD_CarouselContentComponent_Song":
				{
					string mapName = component.GetFieldAsString("mapName", string.Empty);
					SongDatabase.SongEntry song = SongDatabase.Instance.FindSong(mapName);

					if (song != null)
					{
						model.TrackName = song.Title;
						model.Artist = song.Artist;
					}

					break;
				}
			}
		}

		return model;
	}
}

}

}
