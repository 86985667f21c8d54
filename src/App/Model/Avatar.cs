/*
 * Holds an avatar's appearance as small integer codes, converts it to and from a compact hex
 * string, looks up the matching part and color master records, and writes it out as JSON text. The
 * string constructor and ConvertAvatarInfo are inverses for in-range values, and voice is not part
 * of that string. The sprite helpers share one static atlas list, which SetAtlasList must fill
 * before SetSprite is called.
 */
using System;
using System.Collections.Generic;
using JsonFx;
using App.Model.Master;
using App.View.Common;

namespace App.Model
{
  /// <summary>
  /// アバターモデル
  /// </summary>
  [Serializable]
  public class Avatar : ModelBase
  {
      /// <summary>
      /// Shared by every Avatar and null until SetAtlasList runs.
      /// </summary>
      public static IconAtlasList iconAtlasList;

    public Int32 gender;
    public Int32 eye;
    public Int32 eye_color;
    public Int32 mouth;
    public Int32 skin_color;
    public Int32 hair;
    public Int32 hair_color;
    public String voice;

    public Avatar()
    {
    }

      /// <summary>
      /// Parses a 13-character hex code: gender from one digit, then eye, eye_color, mouth,
      /// skin_color, hair and hair_color from two digits each. For example "1020304050607" gives
      /// gender 1, eye 2, eye_color 3, and so on up to hair_color 7. A shorter string makes
      /// Substring throw, and a non-hex character makes Convert throw.
      /// </summary>
      public Avatar(string info)
    {
        this.gender = Convert.ToInt32(info.Substring( 0, 1 ).ToString(), 16);
        this.eye = Convert.ToInt32(info.Substring(1, 2 ).ToString(), 16);
        this.eye_color = Convert.ToInt32(info.Substring(3, 2).ToString(), 16);
        this.mouth = Convert.ToInt32(info.Substring(5, 2).ToString(), 16);
        this.skin_color = Convert.ToInt32(info.Substring(7, 2).ToString(), 16);
        this.hair = Convert.ToInt32(info.Substring(9, 2).ToString(), 16);
        this.hair_color = Convert.ToInt32(info.Substring(11, 2).ToString(), 16);
        // Voice is not carried in the code, so it always starts empty here.
        this.voice = string.Empty;
    }

      public static string iconAtlasListPath = "AvatarIconAtlas";

      //----------------------------------------------------------------------------

      //!深いコピー
      public Avatar Clone()
      {
          // Copies every field, including voice, which the hex code does not carry.
          return new Avatar() {
              gender = this.gender,
              eye = this.eye,
              eye_color = this.eye_color,
              mouth = this.mouth,
              skin_color = this.skin_color,
              hair = this.hair,
              hair_color = this.hair_color,
              voice = this.voice
          };
      }

      /// <summary>
      /// Builds the string the info constructor reads. The layout holds only if gender is 0 to 15
      /// and each other field is 0 to 255; a wider value adds digits and shifts every later field.
      /// </summary>
      public static string ConvertAvatarInfo(Avatar avatar)
      {
          string text = string.Empty;
          text += avatar.gender.ToString("x");
          text += avatar.eye.ToString("x2");
          text += avatar.eye_color.ToString("x2");
          text += avatar.mouth.ToString("x2");
          text += avatar.skin_color.ToString("x2");
          text += avatar.hair.ToString("x2");
          text += avatar.hair_color.ToString("x2");

          return text;
      }

      public App.Model.Master.AvatarParts.EyeType GetEyeMaster()
      {
          // The part lookups pass gender along with the id, while the color lookups below do not.
          return App.Model.Master.AvatarParts.GetAvatarParts(eye, App.Model.Master.AvatarParts.AvatarPart.eye, gender).eye_content;
      }

      public App.Model.Master.AvatarParts.HairStyle GetHairMaster()
      {
          return App.Model.Master.AvatarParts.GetAvatarParts(hair, App.Model.Master.AvatarParts.AvatarPart.hair, gender).hair_content;
      }

      public App.Model.Master.AvatarParts.MouthType GetMouthMaster()
      {
          return App.Model.Master.AvatarParts.GetAvatarParts(mouth, App.Model.Master.AvatarParts.AvatarPart.mouth, gender).mouth_content;
      }



      public App.Model.Master.AvatarColor.EyeColor GetEyeColorMaster()
      {
          return App.Model.Master.AvatarColor.GetMaster<App.Model.Master.AvatarColor.EyeColor>(eye_color, App.Model.Master.AvatarColor.AvatarColorPart.eye);
      }

      public App.Model.Master.AvatarColor.HairColor GetHairColorMaster()
      {
          return App.Model.Master.AvatarColor.GetMaster<App.Model.Master.AvatarColor.HairColor>(hair_color, App.Model.Master.AvatarColor.AvatarColorPart.hair);
      }

      public App.Model.Master.AvatarColor.SkinColor GetSkinColorMaster()
      {
          return App.Model.Master.AvatarColor.GetMaster<App.Model.Master.AvatarColor.SkinColor>(skin_color, App.Model.Master.AvatarColor.AvatarColorPart.skin);
      }


      /// <summary>
      /// True when any of the six part and color codes is 0; gender and voice are not checked.
      /// </summary>
      public bool HasInvalidAvatarData()
      {
          if ( this.eye != 0 &&
               this.eye_color != 0 &&
               this.mouth != 0 &&
               this.skin_color != 0 &&
               this.hair != 0 &&
               this.hair_color != 0)
          {
              return false;
          }

          return true;
      }

      public override String ToString()
      {
          var dic = new Dictionary<String, String>
          {
              { "gender", this.gender.ToString() },
              { "eye", this.eye.ToString() },
              { "eye_color", this.eye_color.ToString() },
              { "mouth", this.mouth.ToString() },
              { "skin_color", this.skin_color.ToString() },
              { "hair", this.hair.ToString() },
              { "hair_color", this.hair_color.ToString() },
              { "voice", this.voice },
          };

          // Every value is written as a string, so numbers appear in quotes in the JSON.
          return JsonFx.JsonWriter.Serialize( dic );
      }


      public static void SetAtlasList(IconAtlasList atlas)
      {
          iconAtlasList = atlas;
      }

      /// <summary>
      /// Takes the atlas that iconAtlasList returns for spriteName, then sets both the atlas and
      /// the name on the sprite.
      /// </summary>
      public static void SetSprite(UISprite sprite, string spriteName) {
          UIAtlas atlas = iconAtlasList.GetAtlas(spriteName);
          sprite.atlas = atlas;
          sprite.spriteName = spriteName;
      }
  }
}
