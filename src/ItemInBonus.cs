/// <summary>
/// Элемент бонуса
/// </summary>
class ItemInBonus
{
	#region Переменные

	/// <summary>
	/// Id предмета
	/// </summary>
	public int Id;

	/// <summary>
	/// Количество предмета
	/// </summary>
	public int Count;
	/// <summary>
	/// - зарезервированное поле
	/// </summary>
	public int UniqId;

	#endregion /* Переменные */
}
