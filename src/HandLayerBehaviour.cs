/*
 * Fades animator layer 1 in or out following RpgData.IsHandLayerActive and publishes the weight to
 * RpgData.HandLayerWeight.
 */
using UnityEngine;

class HandLayerBehaviour : IBehaviour {
    private float weight;

    public HandLayerBehaviour() { }

    #region IBehaviour

    override public BehaviourType Type {
        get { return BehaviourType.HandLayer; }
    }

    override public bool Update() {
        Entity owner = GetOwner();
        if (owner == null || owner.RpgData == null) {
            return false;
        }

        Animator animator = owner.Animator;
        if (animator == null) {
            return false;
        }

        if (owner.RpgData.IsHandLayerActive) {
            // At 10 per second a full fade takes 0.1 s, and the weight stays within 0..1.
            weight += Time.deltaTime * 10.0f;
            weight = Mathf.Min(weight, 1.0f);
        } else {
            weight -= Time.deltaTime * 10.0f;
            weight = Mathf.Max(weight, 0.0f);
        }

        owner.RpgData.HandLayerWeight = weight;

        animator.SetLayerWeight(Layer, weight);

        return true;
    }

    override public int Layer {
        get { return 1; }
    }
    #endregion
}
