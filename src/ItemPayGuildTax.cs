/*
 * A purchasable item for paying the guild tax. Its gold price is the guild's current tax, and
 * buying it adds that amount to the guild chest. Both the price and the purchase checks require
 * the login to belong to a guild.
 */
using System.Xml;

using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;


    internal class ItemPayGuildTax : Item
    {
        public static ItemPayGuildTax instance;

        public ItemPayGuildTax(XmlNode node)
            : base(node)
        {
            instance = this;
        }

        public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            var guild = login.Guild;
            if (guild == null)
            {
                return false;
            }

            // The chest grows by the current tax, so a tax of 50 on a chest of 200 gives 250, and
            // bChange is then set.
            guild.goldInChest += guild.getTax();
            guild.bChange = true;

            return true;
        }

        public override bool CanBuyItem(ServerDataCollections database, LobbyLogin login, string args, out Errors err)
        {
            err = Errors.LogicError;
            var guild = login.Guild;
            if (guild == null)
            {
                return false;
            }

            err = Errors.Success;
            return true;
        }

        public override int GetGoldPrice(LobbyLogin login)
        {
            var guild = login.Guild;
            if (guild == null)
            {
                // -1 stands as the price when the login has no guild.
                return -1;
            }
            return guild.getTax();
        }
    }
