/*
 * A tournament ticket item. CanBuyItem allows a purchase only while the tournament runs and the
 * login holds no ticket, then defers to TournamentInfo.Check for the final result and error code.
 * Buying marks the ticket as bought and resets the lives of every person.
 */
using System;
using System.Xml;

using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;


    internal class ItemTournamentTicket : Item
    {
        public static ItemTournamentTicket instance;
    
        public ItemTournamentTicket(XmlNode node)
            : base(node)
        {
            instance = this;
        }

        public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            if (login != null)
            {
                // The writes below go to login.loginTournamentInfo, so this call must come first.
                login.GetNewLoginTournamentInfo();
                login.loginTournamentInfo.BuyTicket = true;

                foreach (LobbyPerson person in login.persons.Values)
                {
                    // Each person's type gets TournamentInfo.LiveCount lives.
                    login.loginTournamentInfo.SetLifes(person.Type, TournamentInfo.LiveCount);
                }

                return true;
            }
            return false;
        }

        public override bool CanBuyItem(ServerDataCollections database, LobbyLogin login, string args, out Errors err)
        {
            if (TournamentInfo.GetState() != TournamentState.Run || login.loginTournamentInfo.BuyTicket)
            {
                err = Errors.LogicError;
                return false;
            }
            return TournamentInfo.Check(login, out err);
        }
}
