/*
 * Keeps, for each game event type, the list of registered events of that type. When a player
 * completes a type, every matching event id is recorded on the login and OnCompleteEvent is
 * raised, telling whether the login lacked that id before. The overload with a value fires only
 * the events whose Value equals it.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;

internal class GameEventManager
{
	public delegate void OnEventCompleteHandler(LobbyLogin login, int EventId, bool first);

	private Dictionary<GameEventType, List<GameEvent>> gameEvents = new Dictionary<GameEventType, List<GameEvent>>();

	public event GameEventManager.OnEventCompleteHandler OnCompleteEvent;

	/// <summary>
	/// Registrations are not deduplicated, so an event registered twice fires twice per completion.
	/// </summary>
	public void RegisterEvent(GameEvent gameEvent)
	{
		if (!this.gameEvents.ContainsKey(gameEvent.gameEventType))
		{
			this.gameEvents[gameEvent.gameEventType] = new List<GameEvent>();
		}
		this.gameEvents[gameEvent.gameEventType].Add(gameEvent);
	}

	public void OnEventComplete(LobbyLogin login, GameEventType eventType)
	{
		if (!this.gameEvents.ContainsKey(eventType))
		{
			return;
		}
		List<GameEvent> list = this.gameEvents[eventType];
		for (int i = 0; i < list.Count; i++)
		{
			int eventId = list[i].EventId;
			// first is read before AddEvent records the id, so it reflects the login's state
			// before this completion.
			bool first = !login.HaveEvent(eventId);
			login.AddEvent(eventId);
			if (this.OnCompleteEvent != null)
			{
				this.OnCompleteEvent(login, eventId, first);
			}
		}
	}

	public void OnEventComplete(LobbyLogin login, GameEventType eventType, int value)
	{
		if (!this.gameEvents.ContainsKey(eventType))
		{
			return;
		}
		List<GameEvent> list = this.gameEvents[eventType];
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].Value == value)
			{
				int eventId = list[i].EventId;
				bool first = !login.HaveEvent(eventId);
				login.AddEvent(eventId);
				if (this.OnCompleteEvent != null)
				{
					this.OnCompleteEvent(login, eventId, first);
				}
			}
		}
	}
}
