/*
 * A one-shot component that posts a signed guild rating request to the rating server, parses the
 * JSON reply, reports the results through OnGuildRatingList and then destroys itself. Init must
 * run before Unity calls Start, because the request is built from the fields Init stores. Start
 * launches the coroutine, which waits for the HTTP reply. The handler receives a list of guild
 * rating entries and the requesting player's own entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

internal class GuildRatingDataReceiver : uLink.MonoBehaviour
{
	public delegate void GuildRatingListHandler(List<GuildRatingInfo> guildRating, List<PlayerGuildRatingInfo> playerGuildList);

	private const string ExternalApiKey = "YOUR_RATING_API_KEY";

	private PersonType personType;

	private int ratingId;

	private int fieldId;

	private bool fullInfo;

	private int loginId;

	private int guildId;

	private int guildRank;

	private string guildName;

	private AppConfig cfg;

	public event GuildRatingDataReceiver.GuildRatingListHandler OnGuildRatingList;

	public void Init(PersonType personType, int ratingId, int fieldId, bool fullInfo, int loginId, int guildId, int guildRank, string guildName, AppConfig cfg)
	{
		this.personType = personType;
		this.ratingId = ratingId;
		this.fieldId = fieldId;
		this.fullInfo = fullInfo;
		this.loginId = loginId;
		this.guildId = guildId;
		this.guildRank = guildRank;
		this.guildName = guildName;
		this.cfg = cfg;
	}

	private void Start()
	{
		base.StartCoroutine(this.RequestGuildRating());
	}

	/// <summary>
	/// Returns the digest as 32 lowercase hex characters of the string's ASCII bytes. The pooled
	/// builder is returned in finally even if hashing throws.
	/// </summary>
	private static string Md5(string s)
	{
		StringBuilder stringBuilder = null;
		string result;
		try
		{
			stringBuilder = ObjectPoolSB.GetObject();
			MD5 mD = new MD5CryptoServiceProvider();
			byte[] value = mD.ComputeHash(Encoding.ASCII.GetBytes(s));
			for (int i = 0; i < 16; i++)
			{
				stringBuilder.Append(string.Format("{0:x02}", value[i]));
			}
			result = stringBuilder.ToString();
		}
		finally
		{
			ObjectPoolSB.Back(stringBuilder);
		}
		return result;
	}

	private IEnumerator RequestGuildRating()
	{
		// Only the guild name is URL-escaped; the other values are integers.
		string req = string.Format("action=GetGuildRating&loginId={0}&ratingId={1}&fieldId={2}&guildId={3}&guildRank={4}&guildName={5}", new object[]
		{
			this.loginId,
			this.ratingId,
			this.fieldId,
			this.guildId,
			this.guildRank,
			WWW.EscapeURL(this.guildName)
		});
		// The signature is the MD5 of the exact request body followed by the key constant. The
		// same req string is both hashed and posted, so the two always match.
		string sign = GuildRatingDataReceiver.Md5(req + ExternalApiKey);
		WWW www = new WWW(string.Format("http://{0}:{1}/rating.php?sign={2}", this.cfg.RatingIP, this.cfg.RatingPort, sign), Encoding.ASCII.GetBytes(req));
		yield return www;
		List<GuildRatingInfo> ratingList = new List<GuildRatingInfo>();
		List<PlayerGuildRatingInfo> playerGuildList = new List<PlayerGuildRatingInfo>();
		// On a network error, or a reply that is not a JSON object, the handler still fires, with
		// empty lists.
		if (string.IsNullOrEmpty(www.error))
		{
			Hashtable data = JSON.JsonDecode(www.text) as Hashtable;
			if (data != null)
			{
				if (data.ContainsKey("rating"))
				{
					object ratingArr = data["rating"];
					if (ratingArr is ArrayList)
					{
						foreach (object r in (ratingArr as ArrayList))
						{
							Hashtable ratingObj = r as Hashtable;
							if (ratingObj != null)
							{
								ratingList.Add(new GuildRatingInfo(ratingObj));
							}
						}
					}
				}
				if (data.ContainsKey("selfRating"))
				{
					// selfRating is read as one object, so at most one player entry is produced.
					object playerListArr = data["selfRating"];
					Hashtable playerListObj = playerListArr as Hashtable;
					if (playerListObj != null)
					{
						playerGuildList.Add(new PlayerGuildRatingInfo(playerListObj));
					}
				}
			}
		}
		if (this.OnGuildRatingList != null)
		{
			this.OnGuildRatingList(ratingList, playerGuildList);
		}
		// The component destroys itself after delivering, so every request needs a new instance.
		www.Dispose();
		UnityEngine.Object.Destroy(this);
		yield break;
	}
}
