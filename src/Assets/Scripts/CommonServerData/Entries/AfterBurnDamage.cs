/*
 * Holds a damage range and the number of consecutive afterburn indices it covers.
 */
namespace Assets.Scripts.CommonServerData.Entries
{
	class AfterBurnDamage
	{
		public int MinDamage = 0;
		public int MaxDamage = 0;
		public int Count = 0;
		
		public AfterBurnDamage()
		{
		}
	}
}
