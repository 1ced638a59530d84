/*
 * Fire-target effect whose Animator shows a circle scaled to a damage area. It adds a shot flag
 * and a level value, which is the damage area as a fraction of the configured maximum radius, and
 * replaces the end-state wait with a plain countdown.
 */
using UnityEngine;

class FireTargetFxBehaviour : BaseFxBehaviour
{
	const string shotState = "shot";
	const string levelState = "level";

	private float birdDamageArea;
	/// <summary>
	/// Default 5 until Create copies the configured maximum radius.
	/// </summary>
	private float maxRadius = 5.0f;
	
    public FireTargetFxBehaviour(IResourceManager resourceManager, IPathBuilder pathBuilder, FxConfig config, AppConfig appConfig, FxPool fxPool)
        :base(resourceManager, pathBuilder, config, appConfig, fxPool)
	{
	}

	public override void Create(GameObject prefab, FxDescInstance fxDesc, FxDesc cfg)
	{
		base.Create(prefab, fxDesc, cfg);
	
		birdDamageArea = fxDesc.BirdDamageArea;
		maxRadius = cfg.MaxCircleRadius;
	}
	
	protected override void PlayAnimation()
	{
		base.PlayAnimation();
		
		if(animator != null)
		{
			// Area capped at the maximum radius, then normalised: with radius 5, an area of 2
			// gives 0.4 and an area of 8 gives 1.0.
			float damageArea = Mathf.Min(maxRadius, birdDamageArea);
			float damageCoef = damageArea / maxRadius;
			
			animator.SetFloat(shotState, 1.0f);
			animator.SetFloat(levelState, damageCoef);
		}
	}
	
	/// <summary>
	/// Unlike the base version, this does not wait for an "end" state: it zeroes shot and level and
	/// counts destroyTime from the first call.
	/// </summary>
	protected override bool BeginDestroy()
	{
		if(animator == null || destroyTime <= 0)
			return true;
		
		animator.SetFloat(shotState, 0.0f);
		animator.SetFloat(levelState, 0.0f);
		
		if(destroyTimeElapsed > destroyTime)
			return true;
		
		destroyTimeElapsed += Time.deltaTime;
		
		return false;
	}
}
