/*
 * Carries one session's data to event handlers. The constructor groups the profile values into a
 * nested UserDataHolder and keeps the asset, item, monster, paint, product, recipe and battle
 * arrays as raw JSON for the receiver to parse. The school CCT and last server save time stay on
 * SessionArgs itself. Every field is readonly, but the JSONArray objects are held by reference, so
 * their contents can still change through them.
 */
using System;
using TelneRen.SimpleJSON;
using UnityEngine.EventSystems;

namespace Gallanix.ServerComms
{
  public class SessionArgs : EventArgs
  {
    public readonly UserDataHolder UserData;
    public readonly JSONArray Assets;
    public readonly JSONArray Items;
    public readonly JSONArray Monsters;
    public readonly JSONArray Paints;
    public readonly JSONArray Products;
    public readonly JSONArray Recipes;
    public readonly JSONArray Battles;
    public readonly DateTime LastServerSaveTime;
    public readonly string SchoolCCT;
    public SessionArgs(
      int userId,
      string userName,
      string gender,
      int age,
      string schoolYear,
      int countryId,
      int stateId,
      string lastCheckpoint,
      JSONArray custom,
      int totalMoney,
      string language,
      int status,
      string schoolCCT,
      DateTime registrationTime,
      JSONArray assets,
      JSONArray items,
      JSONArray monsters,
      JSONArray paints,
      JSONArray products,
      JSONArray recipes,
      JSONArray battles,
      DateTime lastSaveTime,
      int emojiId,
      string levelPoint
      )
    {
      // Arguments go by position, and several neighbours share a type, so this order must match
      // the UserDataHolder constructor exactly; schoolCCT is not passed and lives only on
      // SessionArgs.
      UserData = new UserDataHolder(userId, userName, gender, age, schoolYear, countryId, stateId, lastCheckpoint, custom, totalMoney, language, status, registrationTime, emojiId, levelPoint);
      Assets = assets;
      Items = items;
      Monsters = monsters;
      Paints = paints;
      Products = products;
      Recipes = recipes;
      Battles = battles;
      LastServerSaveTime = lastSaveTime;
      SchoolCCT = schoolCCT;
    }
    public class UserDataHolder
    {

      public readonly int UserId;
      public readonly string Username;
      public readonly string Gender;
      public readonly int Age;
      public readonly string SchoolYear;
      public readonly int CountryId;
      public readonly int StateId;
      public readonly string LastCheckpoint;
      /// <summary>
      /// Custom stays raw JSON like the arrays on SessionArgs; this class does not read into it.
      /// </summary>
      public readonly JSONArray Custom;
      public readonly int TotalMoney;
      public readonly string Language;
      public readonly int Status;
      public readonly DateTime RegistrationTime;
      public readonly int EmojiId;
      /// <summary>
      /// LevelPoint is a string, so any numeric use needs parsing by the reader.
      /// </summary>
      public readonly string LevelPoint;
      public UserDataHolder(
        int userId,
        string userName,
        string gender,
        int age,
        string schoolYear,
        int countryId,
        int stateId,
        string lastCheckpoint,
        JSONArray custom,
        int totalMoney,
        string language,
        int status,
        DateTime registrationTime,
        int emojiId,
        string levelPoint
        )
      {
        UserId = userId;
        Username = userName;
        Gender = gender;
        Age = age;
        SchoolYear = schoolYear;
        CountryId = countryId;
        StateId = stateId;
        LastCheckpoint = lastCheckpoint;
        Custom = custom;
        TotalMoney = totalMoney;
        Language = language;
        Status = status;
        RegistrationTime = registrationTime;
        EmojiId = emojiId;
        LevelPoint = levelPoint;
      }
    }
  }
}
