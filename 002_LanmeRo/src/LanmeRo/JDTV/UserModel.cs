/*
 * Builds a user model from profile JSON. Text fields default to empty, the avatar and skin numbers
 * become image URIs through CustomizableItemDatabase, and the country number becomes a flag URI.
 */
using UnityEngine;
using LanmeRo.DancerProfile;

namespace LanmeRo.JDTV
{
    public class UserModel
    {
        public string Id;
        public string Name;
        public string AvatarUrl;
        public string SkinUrl;
        public string FlagUrl;

        public static UserModel CreateFromJSON(LightJSON.JSON json)
        {
            // Missing avatar or skin fields fall back to 0 and a missing country falls back to a
            // fixed default code; all three numbers are truncated to int.
            return new UserModel
            {
                Id = json.GetFieldAsString("profileId", string.Empty),
                Name = json.GetFieldAsString("name", string.Empty),
                AvatarUrl = CustomizableItemDatabase.Instance.getImageURI(LanmeRo.DancerProfile.CustomizableItem.CustomizableItemType.Avatar, (int)json.GetFieldAsNumber("avatar", 0)),
                SkinUrl = CustomizableItemDatabase.Instance.getImageURI(LanmeRo.DancerProfile.CustomizableItem.CustomizableItemType.Skin, (int)json.GetFieldAsNumber("skin", 0)),
                FlagUrl = CountryDatabase.GetFlagUri((int)json.GetFieldAsNumber("country", 9627))
            };
        }
    }
}
