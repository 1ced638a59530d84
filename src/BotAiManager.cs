/*
 * Sets up a bot's hero and reports when a fight ends. After Init, the first HeroCreated event from
 * the client attaches gravity, bot, reaction and platform-following behaviours to the hero. Health
 * and statistics updates from the network form are listened to from construction on. A statistics
 * update whose timer is zero raises Complete. Init has to run before the hero is created, because
 * the behaviours are attached only from the HeroCreated handler.
 */
using UnityEngine;
using System;
using Assets.Scripts.InstanceServer;

class BotAiManager : IGameManager
{
    private Entity _controlledEntity = null;

    private ILogger _logger;
    private EntityManager _entityManager;
    private NetworkManager _networkManager;


    public BotAiManager(ILogger logger, EntityManager entityManager, NetworkManager networkManager)
        : base(logger)
    {
        _logger = logger;
        _entityManager = entityManager;
        _networkManager = networkManager;

        _networkManager.Form.OnChangeStatistic += new FormRpcListener.OnChangeStatisticHandler(OnChangeStatistic);
        _networkManager.Form.OnChangeHealth += new FormRpcListener.OnChangeHealthHandler(OnChangeHealth);
    }

    /// <summary>
    /// Raised with empty arguments on every statistics update that carries a zero timer, so it can
    /// fire more than once.
    /// </summary>
    public event EventHandler Complete;

    private void OnChangeHealth(float health, bool bHit, int attackerId)
    {
        // Only logs the update; bot behaviour does not react to health here.
        _logger.Send("Bot OnChangeHealth - " + health  + "; is hit - " + bHit);
    }

    private void OnChangeStatistic(GameStatistics gs, int timer, int ressurect_price, int timeTillMidnight)
    {
        if (timer == 0)
        {
            _logger.Send("End of the fight !!!!");
			if (Complete != null)
				Complete.Invoke(this, EventArgs.Empty);
        }            
    }

    public void Init()
    {
        _networkManager.Client.HeroCreated += onMainHeroCreated;
    }

    void onMainHeroCreated(object sender, EventArgs e)
    {
        // Unsubscribing first makes the setup one-shot, so a later HeroCreated does not push a
        // second set of behaviours onto the hero.
        _networkManager.Client.HeroCreated -= onMainHeroCreated;
        _controlledEntity = _entityManager.Hero;

        // All four behaviours are pushed onto the hero entity from the entity manager in this
        // fixed order.
        _controlledEntity.PushBehaviour(new GravityBehaviour());
        _controlledEntity.PushBehaviour(new BotStupidBehaviour(_logger, _networkManager));
        _controlledEntity.PushBehaviour(new ReactionBehaviour(_logger));
        _controlledEntity.PushBehaviour(new FollowPlatformBehaviour(_logger));
    }
}
