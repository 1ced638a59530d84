/*
 * Base for app rating managers; subclasses implement Vote, the single rating action.
 */
using UnityEngine;

abstract class IRateAppManager : IGameManager
{
  public IRateAppManager(ILogger logger)
    : base(logger)
  {
  }
  public abstract void Vote();
}
