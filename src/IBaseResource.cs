/*
 * Base for URL-backed resources that tracks a load state and fires events on state changes. Load
 * hands a resource still in WaitCreation to ResourceManager, replays Ready or ErrorLoad if loading
 * already finished, and ignores any other state. SetState fires an event only when the state
 * actually changes.
 */
using System;

internal abstract class IBaseResource : IResource
{
	public IBaseResource (string url, ResourceManager resourceManager, ILogger logger) : base (logger)
	{
		this.resourceManager = resourceManager;
		this.url = url;
		this.logger = logger;
	}
	
	protected ResourceManager resourceManager;
	protected string url = String.Empty;
	protected ResourceState state = ResourceState.WaitCreation;
	public ResourceState State {
		get { return state; }
	}
	
	public override string Url {
	  get { return url; }	
	}
	
	private void LoadResource ()
	{
		resourceManager.Load (this);
	}
	
	public override void Load ()
	{
		switch (State) {
		case ResourceState.WaitCreation:
			LoadResource ();
			break;
		case ResourceState.Ready:
			FireOnReady ();
			break;
		case ResourceState.ErrorLoad:
			FireOnError ();
			break;
		default:
			break;
		}
	}
	
	public abstract void StartLoadingObject ();
	
	public void SetState (ResourceState value)
	{
		// Setting the same state twice fires nothing, so listeners are notified once per
		// transition.
		if (State != value) {
			state = value;
			switch (State) {
			case ResourceState.Ready:
				FireOnReady ();
				break;
			case ResourceState.ErrorLoad:
				FireOnError ();
				break;
			case ResourceState.Loaded:
				FireOnLoaded ();
				break;
			default:
				break;
			}
		}	
	}
	
	public virtual void Dispose ()
	{
		state = ResourceState.WaitCreation;
	}
	
	private ILogger logger;
	protected ILogger Logger { get { return logger; } }
}
