using System.Xml;

namespace Assets.Scripts.CommonServerData.Entries
{
    /// <summary>
    /// Информация об использовании бустеров
    /// </summary>
    class BoosterInfos
    {
        /// <summary>
        /// Увеличение урона, которое можно получить от бустера
        /// </summary>
        public static int AdrenalineSpeedMultiplicator = 50 ;

        /// <summary>
        /// Уменьшение получаемого урона, которое можно получить от бустера
        /// </summary>
        public static int AdrenalineReceiveDMGMultiplicator = -50 ;
        
        /// <summary>
        /// Период между регенерациями хп
        /// </summary>
        public static int RegenerationHeals = 10 ;
        
        /// <summary>
        /// Увеличение урона, которое можно получить от бустера
        /// </summary>
        public static int BadDamageDMGMultiplicator = 300 ;

        /// <summary>
        /// Уменьшение скорострельности, которое можно получить от бустера
        /// </summary>
        public static int BadDamageRateOfFireMultiplicator = -50 ;

        /// <summary>
        /// Уменьшение времени перезарядки, которое можно получить от бустера
        /// </summary>
        public static int BadDamageReloadTimeMultiplicator = -50 ;

        /// <summary>
        /// Увеличение скорости перемещения, которое можно получить от бустера
        /// </summary>
        public static int SpeedBoosterMultiplicator = 100 ;

        /// <summary>
        /// Шанс критического удара
        /// </summary>
        public static int CriticalBoosterChance = 100 ;
        
        /// <summary>
        /// Увеличение скорости перемещения, которое можно получить от бустера
        /// </summary>
        public static int InsanitySpeedMultiplicator = 100 ;
        
        /// <summary>
        /// Инициализация
        /// </summary>
        public static void Init(XmlNode node) 
        {
            // With no node, every setting keeps its built-in default below.
            if(node == null)
                return;

            // Each attribute that is missing keeps the current value, so Init only overrides what
            // the node lists. If it is called a second time, values set by the first call stay as
            // the fallback.
            AdrenalineSpeedMultiplicator = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "AdrenalineSpeedMultiplicator", AdrenalineSpeedMultiplicator);
            AdrenalineReceiveDMGMultiplicator = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "AdrenalineReceiveDMGMultiplicator", AdrenalineReceiveDMGMultiplicator);
            RegenerationHeals = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "RegenerationHeals", RegenerationHeals);
            BadDamageDMGMultiplicator = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "BadDamageDMGMultiplicator", BadDamageDMGMultiplicator);
            BadDamageRateOfFireMultiplicator = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "BadDamageRateOfFireMultiplicator", BadDamageRateOfFireMultiplicator);
            BadDamageReloadTimeMultiplicator = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "BadDamageReloadTimeMultiplicator", BadDamageReloadTimeMultiplicator);
            SpeedBoosterMultiplicator = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "SpeedBoosterMultiplicator", SpeedBoosterMultiplicator);
            CriticalBoosterChance = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "CriticalBoosterChance", CriticalBoosterChance);
            InsanitySpeedMultiplicator = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "InsanitySpeedMultiplicator", InsanitySpeedMultiplicator);
        }
    }
}
