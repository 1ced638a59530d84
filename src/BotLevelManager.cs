/*
 * Runs level loading for a bot without user interface. The base manager gets nulls and false for
 * most of its optional collaborators. Update polls a Preloading, Loading, Playing state machine,
 * and each state moves on only when its check reports done. OnEnterGameReceived starts the
 * sequence, and it also stores the time that OnConnectedToSil later subtracts to fill
 * BotStatistic.InstanceConnectTime.
 */
using UnityEngine;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;

class BotLevelManager : LevelManager
{
	private BotStatistic botStatistic;
	/// <summary>
	/// Time.time in seconds when the EnterGame reply was handled; stays 0 until then.
	/// </summary>
	private float connectInstanceStatTime;

	public BotLevelManager(IResourceManager resourceManager, EntityManager entityManager, ClientTransportManager transportManager, NetworkManager networkManager,
		IPathBuilder pathBuilder, ILogger logger, AppConfig config, BotStatistic botStatistic, PlayerPersistentData playerData)
		:base (resourceManager, entityManager, null, transportManager, networkManager, pathBuilder, logger, config, null, null, false, null, playerData, null, null, null)
	{
		this.botStatistic = botStatistic;
		// The time to connect to the instance is measured from connectInstanceStatTime, which
		// OnEnterGameReceived sets in the frame the bot starts its connect.
		transportManager.OnConnectedSil += OnConnectedToSil;
	}

	protected override void LoadLevel(string levelName)
	{
		// A new loader is built for each load, again with its optional parts left null or false.
		loader = new LevelLoadingManager(resourceManager, formManager, entityManager, pathBuilder, false, null, null, networkManager, null, null, null, null);
		loader.StartLoading(levelName, false, null);
	}

	private void OnConnectedToSil(object sender, System.EventArgs e)
	{
		// Unsubscribing means only the first connect is measured.
		if (transportManager != null)
			transportManager.OnConnectedSil -= OnConnectedToSil;
		// Example: EnterGame handled at 12.0 s and connected at 13.5 s stores 1.5 s. If the
		// connect arrives before EnterGame, the stored value is the absolute time.
		botStatistic.InstanceConnectTime = Time.time - connectInstanceStatTime;
	}

	protected override void OnEnterGameReceived(int errorCode, string ip, int port, string ticket, string levelName)
	{
		base.OnEnterGameReceived(errorCode, ip, port, ticket, levelName);
		// The level name is kept for the LoadLevel call that Update makes once preloading is done.
		this.levelName = levelName;
		connectInstanceStatTime = Time.time;

		// Registering the Server stage is what lets OnPreloaded(LoadingStage.Server) in Update
		// later report it finished. Setting Preloading starts the state machine.
		networkManager.RegisterStage(LoadingStage.Server, null);
		state = State.Preloading;
	}

	/// <summary>
	/// BotLobbyManager already connects to the instance on EnterGame; reconnecting here would
	/// drop the hero the first connection spawned.
	/// </summary>
	protected override void StartLevel()
	{
		if (uLink.Network.status != uLink.NetworkStatus.Connected)
			base.StartLevel();
	}

	public override void Update()
	{
		// Polled every frame. Idle and Playing do nothing, and Playing is final.
		switch (state)
		{
		case State.Idle:
			break;
		case State.Preloading:
			if (OnPreloaded(LoadingStage.Server))
			{
				LoadLevel(levelName);
				state = State.Loading;
			}
			break;
		case State.Loading:
			if (OnLoading())
			{
				StartLevel();
				state = State.Playing;
			}
			break;
		case State.Playing:
			break;
		}
	}
}
