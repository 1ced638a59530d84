/*
 * Holds one offer promotion read from an XML node. OfferId and Type default to -1 and
 * DurationHours to 24 when the attributes are missing.
 */
using System;
using System.Xml;

using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;



namespace Assets.Scripts.CommonServerData.Entries
{
	class OfferPromotion
	{
		public int OfferId = -1;
		public int DurationHours = 24;
		public int Type;

		public OfferPromotion(XmlNode node)
		{
			OfferId = Utils.Common.XmlUtils.getInt(node, "OfferId", -1);			
			DurationHours = Utils.Common.XmlUtils.getInt(node, "DurationHours", 24);
			Type = Utils.Common.XmlUtils.getInt(node, "Type", -1);			
		}
	}
}
