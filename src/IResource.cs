using System;
using System.Xml;

/// <summary>
/// A loadable resource: Load starts (or repeats the outcome of) the load, which ends in OnReady
/// or OnError; OnLoaded reports a bundle that is downloaded but not yet instantiated.
/// </summary>
internal abstract class IResource
{
	public IResource (ILogger logger)
	{
	}

	public event EventHandler OnReady;
	public event EventHandler OnError;
	public event EventHandler OnLoaded;

	public abstract string Url { get; }

	public abstract void Load ();

	public abstract System.Object Data { get; }

	/// <summary>
	/// Any object the requester attaches to find its own context again in the handlers.
	/// </summary>
	public System.Object CustomData { get; set; }

	/// <summary>
	/// The loaded document for XML resources; other resources have none.
	/// </summary>
	public virtual XmlDocument Xml {
		get { return Data as XmlDocument; }
	}

	/// <summary>
	/// The loaded raw bytes for data resources; other resources have none.
	/// </summary>
	public virtual byte[] Bytes {
		get { return Data as byte[]; }
	}

	protected virtual void FireOnReady ()
	{
		if (OnReady != null)
			OnReady (this, EventArgs.Empty);
	}

	protected virtual void FireOnError ()
	{
		if (OnError != null)
			OnError (this, EventArgs.Empty);
	}

	protected virtual void FireOnLoaded ()
	{
		if (OnLoaded != null)
			OnLoaded (this, EventArgs.Empty);
	}
}
