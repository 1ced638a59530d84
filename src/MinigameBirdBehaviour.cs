/*
 * Adds a point reaction to the lobby bird. PointReaction plays StateId 12 and collects the
 * renderers. Update then fades them by lowering each material's "_CutOff" from 1 to 0 over one
 * second. This Update replaces the base one, so random state changes stop.
 */
using UnityEngine;

class MinigameBirdBehaviour : LobbyBirdBehaviour
{
    bool started = false;
    float startTime = 0;
    Renderer[] renderers;

    public MinigameBirdBehaviour() { }

    public override BehaviourType Type { get { return BehaviourType.MinigameBird; } }

    public override bool Update()
    {
        if (started && renderers != null && renderers.Length > 0)
        {
            float timeToEnd = startTime - Time.time;
            // The value is startTime minus now, clamped to [0,1]. For example, 0.6 s after
            // PointReaction it is 0.4, so shadows are off and the cutoff is 0.4.
            float value = Mathf.Max(0, Mathf.Min(1f, timeToEnd));

            for(int i=0; i<renderers.Length; i++)
            {
                var r = renderers[i];

                if(value < 0.5f)
                {
                    r.castShadows = false;
                }

                for (int j = 0; j < r.materials.Length; j++)
                {
                    Material m = r.materials[j];
                    if (m.HasProperty("_CutOff"))
                    {
                        m.SetFloat("_CutOff", value);
                    }
                }
            }
        }

        return true;
    }

    public void PointReaction()
    {
        if (animator != null)
        {
            started = true;
            startTime = Time.time + 1f;

            animator.SetInteger("StateId", 12);
            // Includes inactive children, so hidden parts fade as well.
            renderers = owner.GetComponentsInChildren<Renderer>(true);
        }
    }
}
