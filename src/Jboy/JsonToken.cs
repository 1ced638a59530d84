namespace Jboy
{
	/// <summary>
	/// Kind of the item that JsonReader.Read met. A property name is met as a String.
	/// </summary>
	public enum JsonToken
	{
		None,
		ObjectStart,
		ObjectEnd,
		ArrayStart,
		ArrayEnd,
		String,
		Number,
		Bool,
		Null,
	}
}
