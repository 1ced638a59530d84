/*
 * An elixir item that also carries a booster id, read from the same XML node after the base
 * ItemElixir constructor has run on it.
 */
using System.Xml;
using Assets.Scripts.CommonServerData.Entries;

class Booster : ItemElixir
{
	#region Переменные

    /// <summary>
    /// - идентификатор бустера.
    /// </summary>
    public int BoosterId ;

	#endregion /* Переменные */

	#region Конструкторы

    /// <summary>
    /// Конструктор
    /// </summary>
    public Booster(XmlNode node, Item.ItemGetById item_get)
        : base(node, item_get)
    {
        // -1 is the fallback passed to getInt.
        BoosterId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "BoosterId", -1);
    }

	#endregion /* Конструкторы */

}
