/*
 * Wraps a JSON string that is decoded once in the constructor; Load does nothing and Url is always
 * empty.
 */
using System;

internal class JsonResource : IResource
{
	public JsonResource (ILogger logger, string json) : base (logger)
	{
		data = JSON.JsonDecode (json);
	}
	
	object data;
	public override void Load ()
	{
		 
	}
	
	public override System.Object Data {
		get {
			return data;
		}
	}

	public override string Url {
		get {
			return String.Empty;
		}
	}
}
