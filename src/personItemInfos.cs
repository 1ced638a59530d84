/*
 * Captures one person's consumables and match state and carries it over a uLink BitStream. This
 * covers selected elixirs and their counts, equipment, ammo, bird rank and count, tournament lives
 * and, in survival games, time and gold. The server-side constructor gathers these from the login,
 * the person and the ServerPersonBehaviour. The stream constructor and Serialize must keep the
 * same field order, and both include the survival fields only when gameType is Survival.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using uLink;

internal class personItemInfos
{
	public int loginid;

	public PersonType personType;

	public int hp_elixir_id;

	public int hp_elixir_count;

	public int energy_elixir_id;

	public int energy_elixir_count;

	public int equip_id;

	public int equip_count;

	public int selected_ammo_id = -1;

	/// <summary>
	/// Maps ammo id to count. On the server it also includes the rounds loaded in the magazine of
	/// the selected ammo.
	/// </summary>
	public Dictionary<int, int> ammos = new Dictionary<int, int>();

	public int bird_rank;

	public int bird_count;

	public int tournamentLives;

	public GameType gameType;

	public int survivalTime;

	public int survivalGold;

	/// <summary>
	/// Reads the layout Serialize writes. gameType is read before the survival fields so the same
	/// check decides whether they are present.
	/// </summary>
	public personItemInfos(BitStream stream)
	{
		loginid = stream.Read<int>();
		personType = (PersonType)stream.Read<int>();
		hp_elixir_id = stream.Read<int>();
		hp_elixir_count = stream.Read<int>();
		energy_elixir_id = stream.Read<int>();
		energy_elixir_count = stream.Read<int>();
		equip_id = stream.Read<int>();
		equip_count = stream.Read<int>();
		selected_ammo_id = stream.Read<int>();
		// Number of ammo id/count pairs that follow.
		int num = stream.Read<int>();
		for (int i = 0; i < num; i++)
		{
			int key = stream.Read<int>();
			int value = stream.Read<int>();
			ammos[key] = value;
		}
		bird_rank = stream.Read<int>();
		bird_count = stream.Read<int>();
		tournamentLives = stream.Read<int>();
		gameType = (GameType)stream.Read<int>();
		if (gameType == GameType.Survival)
		{
			survivalTime = stream.Read<int>();
			survivalGold = stream.Read<int>();
		}
	}

	/// <summary>
	/// Finds the login that owns the behaviour's network view, then that login's person of the
	/// behaviour's person type.
	/// </summary>
	public personItemInfos(InstanceGameManager instanceGameManager, ServerPersonBehaviour spb)
	{
		LobbyLogin login = instanceGameManager.getLogin(((NetworkViewBase)spb.View).owner);
		LobbyPerson lobbyPerson = login.persons[spb.PersonType];
		loginid = login.loginId;
		personType = lobbyPerson.Type;
		hp_elixir_id = login.selectedHPElixir;
		// Each elixir count comes from login.elixirCount for the selected id, so id and count
		// describe the same elixir.
		hp_elixir_count = login.elixirCount(login.selectedHPElixir);
		energy_elixir_id = login.selectedEnergyElixir;
		energy_elixir_count = login.elixirCount(login.selectedEnergyElixir);
		equip_id = login.selectedEquipId;
		equip_count = (int)spb.EquipCount;
		selected_ammo_id = lobbyPerson.selectedAmmoId;
		ammos = lobbyPerson.getAmmosCopy();
		// Loaded rounds are added only when the magazine is non-empty and the dictionary already
		// has the selected id. For example, 40 in stock and 12 loaded gives 52, while an id
		// missing from the dictionary gets no entry.
		if (lobbyPerson.ammoInMagazine > 0 && ammos.ContainsKey(lobbyPerson.selectedAmmoId))
		{
			ammos[lobbyPerson.selectedAmmoId] += lobbyPerson.ammoInMagazine;
		}
		bird_rank = lobbyPerson.selectedBirdsRank;
		bird_count = lobbyPerson.GetBirdCount(lobbyPerson.selectedBirdsRank);
		// Zero when the login has no tournament info.
		tournamentLives = ((login.loginTournamentInfo != null) ? login.loginTournamentInfo.GetLifes(spb.PersonType) : 0);
		gameType = instanceGameManager.GameType;
		if (gameType == GameType.Survival)
		{
			survivalTime = spb.survivalTime;
			survivalGold = spb.survivalGold;
		}
	}

	/// <summary>
	/// Omits gameType and the survival fields.
	/// </summary>
	public override string ToString()
	{
		string text = string.Concat(new object[9] { "Login : ", loginid, ", Person : ", personType, ", HPElixir (", hp_elixir_id, " : ", hp_elixir_count, ")" });
		text = text + ", EnergyElixir (" + energy_elixir_id + " : " + energy_elixir_count + ")";
		text = text + ", Equip (" + equip_id + " : " + equip_count + ")";
		text = text + ", selected_ammo_id = " + selected_ammo_id;
		foreach (KeyValuePair<int, int> ammo in ammos)
		{
			text = text + ", Ammo (" + ammo.Key + " : " + ammo.Value + ")";
		}
		text = text + ", Bird (" + bird_rank + " : " + bird_count + ")";
		return text + ", TournamentLives : " + tournamentLives;
	}

	public static void RegisterBitStreamCodecs()
	{
		BitStreamCodec.Add<personItemInfos>(DeSerialize, Serialize);
	}

	/// <summary>
	/// Writes in the order the stream constructor reads. The survival check here must match the one
	/// there, or every later read would be off.
	/// </summary>
	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		personItemInfos personItemInfos = (personItemInfos)value;
		stream.Write(personItemInfos.loginid);
		stream.Write((int)personItemInfos.personType);
		stream.Write(personItemInfos.hp_elixir_id);
		stream.Write(personItemInfos.hp_elixir_count);
		stream.Write(personItemInfos.energy_elixir_id);
		stream.Write(personItemInfos.energy_elixir_count);
		stream.Write(personItemInfos.equip_id);
		stream.Write(personItemInfos.equip_count);
		stream.Write(personItemInfos.selected_ammo_id);
		// Count prefix, then key/value pairs in dictionary enumeration order.
		stream.Write(personItemInfos.ammos.Count);
		foreach (KeyValuePair<int, int> ammo in personItemInfos.ammos)
		{
			stream.Write(ammo.Key);
			stream.Write(ammo.Value);
		}
		stream.Write(personItemInfos.bird_rank);
		stream.Write(personItemInfos.bird_count);
		stream.Write(personItemInfos.tournamentLives);
		stream.Write((int)personItemInfos.gameType);
		if (personItemInfos.gameType == GameType.Survival)
		{
			stream.Write(personItemInfos.survivalTime);
			stream.Write(personItemInfos.survivalGold);
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		return new personItemInfos(stream);
	}
}
