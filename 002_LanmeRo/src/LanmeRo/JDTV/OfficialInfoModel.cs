using UnityEngine;

namespace LanmeRo.JDTV
{
    /// <summary>
    /// Holds the title and description read from JSON; Id is always "ubi".
    /// </summary>
    public class OfficialInfoModel
    {
        public string Id;
        public string Title;
        public string Description;

        public static OfficialInfoModel CreateFromJSON(LightJSON.JSON json)
        {
            return new OfficialInfoModel
            {
                Id = "ubi",
                Title = json.GetFieldAsString("title", string.Empty),
                Description = json.GetFieldAsString("description", string.Empty)
            };
        }
    }
}
