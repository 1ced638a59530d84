/*
 * Snapshots a person's progression (rank, stars, XP toward the next level, skill, weapon level,
 * head and achievements) and writes it to or reads it from a uLink BitStream. One constructor
 * derives the values from a LobbyPerson and the server data. The other reads them in the exact
 * order Serialize writes them, so both must change together.
 */
using System;

using uLink;
using Jboy;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;

class LobbyPersonInfo
{
	public int Rank;
	public int StarsCount;
	public int CurrentXP;
	public int XPForNextLevel;
	public int SkillId;
	public int WeaponLevel;

	public int HeadId = -1;
	public AchievementCollection Achievements;

	/// <summary>
	/// Rank and stars come from the skill table, not from the person's cached fields. The
	/// achievements field refers to the person's collection rather than a copy.
	/// </summary>
	public LobbyPersonInfo(LobbyPerson person, ServerDataCollections serverDataCollection)
	{
		int currentXP = person.Xp;
		
		int nextXp;
		Skill currentSkill = serverDataCollection.GetPersonSkill(currentXP, out nextXp);
		
		Rank = currentSkill.Rank;
		StarsCount = currentSkill.StarsCount;
		
		// Takes the out value of GetPersonSkill rather than person.Xp, capped at the level
		// requirement: 1200 against a requirement of 1000 gives 1000.
		CurrentXP = Math.Min(nextXp, currentSkill.ExpForNextLevel);
		XPForNextLevel = currentSkill.ExpForNextLevel;
		SkillId = currentSkill.Id;
		Achievements = person.achievements;
		WeaponLevel = person.WeaponUpgrade;

		HeadId = person.HeadId;
	}

	/// <summary>
	/// Reads fields in the same order Serialize writes them, with achievements last.
	/// </summary>
	public LobbyPersonInfo(BitStream stream)
	{
		Rank = stream.Read<int>();
		StarsCount = stream.Read<int>();
		CurrentXP = stream.Read<int>();
		XPForNextLevel = stream.Read<int>();
		SkillId = stream.Read<int>();
		WeaponLevel = stream.Read<int>();

		HeadId = stream.Read<int>();
		Achievements = AchievementCollection.DeSerialize(stream);
	}

	public override string ToString()
	{
		return " Rank: " + Rank
			+ " with " + StarsCount + " stars. "
			+ "exp: " + CurrentXP + "/" + XPForNextLevel;
	}

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)  //INetworkSerializable
    {
        LobbyPersonInfo person = (LobbyPersonInfo)value;
		stream.Write<int>(person.Rank);
		stream.Write<int>(person.StarsCount);
		stream.Write<int>(person.CurrentXP);
		stream.Write<int>(person.XPForNextLevel);
		stream.Write<int>(person.SkillId);
		stream.Write<int>(person.WeaponLevel);
		stream.Write<int>(person.HeadId);
		AchievementCollection.Serialize(stream, person.Achievements);
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions) //INetworkSerializable
    {
        return new LobbyPersonInfo(stream);
    }
}
