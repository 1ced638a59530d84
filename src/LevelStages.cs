/// <summary>
/// Constants are compiled into callers, so changes need those rebuilt.
/// </summary>
static internal class LevelStages
{
	public const float PROTOTYPE = 1000.0f;
	public const float BULLET_POOL = 1500.0f;
};//end of LevelStages
