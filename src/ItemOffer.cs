/*
 * A purchasable item that pays out the login's active offer. CanBuyItem checks that an offer is
 * active. OnBuyItem turns the prizes list into rewards, grants each one, then resets the offer
 * state and calls OnGiveItemOffer.
 */
using System.Xml;
using System.Collections.Generic;

using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;


internal class ItemOffer : Item
{
	public static ItemOffer instance;

	ServerDataCollections sdc;

	public List<GamePrize> prizes;
	public ItemOffer(XmlNode node, ServerDataCollections db)
		: base(node)
	{
		sdc = db;
		instance = this;	
	}


	public override bool CanBuyItem(ServerDataCollections database, LobbyLogin login, string args, out Errors err)
	{
		err = Errors.LogicError;
		int expired;
		// The expiry value is not used; only availability decides the result.
		bool avaliable = login.GetActiveOfferInfo(login.LoginOffers2, out expired);
		if (!avaliable)
		{
			return false;
		}
		err = Errors.Success;
		return true;
	}

	public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
	{
		List<Reward> rewards = GamePrize.GetRewards(prizes, sdc, login, login.Person);
		

		foreach (var v in rewards)
		{
			sdc.AddGameBonus(login, v, GetCurrencySource.MatchReward);
		}

		// Reset runs before OnGiveItemOffer, so the callback receives the already reset offer
		// state.
		login.LoginOffers2.Reset();
		LobbyLogin.OnGiveItemOffer(login.LoginOffers2, login);
		return true;
	}
}
