/*
 * Base for achievement notifiers; subclasses implement Send, receiving an achievement's id, texts
 * and flags.
 */
using UnityEngine;

abstract class IAchievementNotifier : IGameManager
{
  public abstract void Send(int achieveId, string achieveTitle, string achieveText, bool achievePublic, bool achieveAgain);

  public IAchievementNotifier(ILogger logger)
    : base(logger)
  {
  }
}
