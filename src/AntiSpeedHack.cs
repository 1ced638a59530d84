/*
 * Compares elapsed wall-clock time with Unity's game time on each tick of its timer base class.
 * Outside the lobby, each drift above five seconds adds a warning and restarts both baselines; in
 * the lobby, the baselines and warnings reset. Ten warnings report the client as a cheater and set
 * a flag that raises OnKickUser on every later tick.
 */
using System;
using Jboy;
using UnityEngine;

internal class AntiSpeedHack : ActivatedByTimer
{
	const float _TIME_INACCURANCY = 5f;
	const int _WARNINGS_MAX_COUNT = 10;

	DateTime _sysTime;
	float _gameTime;
	int _warningsCount;
	NetworkManager _networkManager;
	EntityManager _entityManager;
	bool _kickUser;

	public AntiSpeedHack(ILogger logger, NetworkManager networkManager, EntityManager entityManager)
		: base(logger, 0.5f)
	{
		init();
		_networkManager = networkManager;
		_entityManager = entityManager;
	}

	public event EventHandler OnKickUser;

	public override void OnTimer()
	{
		// The flag is never cleared, so the event fires on each tick after the limit is reached.
		if (_kickUser && OnKickUser != null)
		{
			OnKickUser(this, EventArgs.Empty);
		}

		if (_entityManager.Hero != null && _entityManager.Hero.RpgData != null)
		{
			if (_entityManager.Hero.RpgData.IsLobby)
			{
				init();
				_warningsCount = 0;
			}
			else
			{
				// Example: 12 s of real time against 6 s of game time gives 6, which exceeds 5 and
				// counts as a warning.
				double deltaTime = Math.Abs((DateTime.Now - _sysTime).TotalSeconds - (Time.time - _gameTime));

				if (deltaTime > _TIME_INACCURANCY)
				{
					_warningsCount++;

					init();

					if (_warningsCount >= _WARNINGS_MAX_COUNT)
					{
						if (_entityManager.Hero != null && _entityManager.Hero.RpgData != null)
						{
							_networkManager.Client.CheaterBusted();
						}

						_kickUser = true;
					}
				}
			}
		}
	}

	private void init()
	{
		_sysTime = DateTime.Now;
		_gameTime = Time.time;
	}

}
