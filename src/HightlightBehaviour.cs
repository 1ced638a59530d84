/*
 * Tints the owner's outline in a booster's colour, fades it in over one second, and fades it out
 * after BeginDestroy. elapsed is the 0..1 factor that scales the colour, and each frame it is
 * published to RpgData with the booster ID. The behaviour ends itself when the fade-out reaches 0,
 * and Dispose clears the outline.
 */
using UnityEngine;

class HightlightBehaviour : IBehaviour {
    private int boosterId = -1;
    private Color color = Color.white;
    private const float FADE_SPEED = 1.0f;
    private float elapsed;
    private bool destroyed;

    public HightlightBehaviour(int boosterId) {
        this.boosterId = boosterId;
    }

    #region IBehaviour

    override public BehaviourType Type {
        get { return BehaviourType.Highlight; }
    }

    override public void Create(Entity owner) {
        base.Create(owner);

        PersonsConfig cfg = owner.Config;
        if (cfg != null) {
            PersonsConfig.BoosterDesc boosterDesc = cfg.GetBoosterDesc(boosterId);
            if (boosterDesc != null) {
                color = boosterDesc.color;
            }
        }

        elapsed = 0.0f;
    }

    override public bool Update() {
        owner.RpgData.CurrentBoosterID = boosterId;
        owner.RpgData.BoosterElapsed = elapsed;

        if (destroyed) {
            // Returning false only at 0 lets the fade-out finish before disposal.
            if (elapsed <= 0.0f) {
                return false;
            }

            elapsed -= FADE_SPEED * Time.deltaTime;
            elapsed = Mathf.Max(0.0f, elapsed);

            // The alpha is scaled too: at elapsed 0.5 white becomes (0.5,0.5,0.5,0.5).
            SetColor(color * elapsed);
        } else {
            elapsed += FADE_SPEED * Time.deltaTime;
            elapsed = Mathf.Min(1.0f, elapsed);

            SetColor(color * elapsed);
        }

        return true;
    }

    private void SetColor(Color color) {
        PersonDataReceiver receiver = owner.GetComponent<PersonDataReceiver>();
        if (receiver != null) {
            for (int i = 0; i < receiver.Materials.Length; ++i) {
                Material material = receiver.Materials[i];
                if (material == null) {
                    continue;
                }

                if (material.HasProperty("_OutlineColor")) {
                    material.SetColor("_OutlineColor", color);
                }
            }
        }
    }

    override public void Dispose() {
        owner.RpgData.CurrentBoosterID = -1;
        owner.RpgData.BoosterElapsed = 0.0f;
        SetColor(new Color(0.0f, 0.0f, 0.0f, 0.0f));

        base.Dispose();
    }

    /// <summary>
    /// The fade-out always starts from full strength, even after an unfinished fade-in, and false
    /// is returned while it is still to run.
    /// </summary>
    override public bool BeginDestroy() {
        elapsed = 1.0f;
        destroyed = true;
        return false;
    }

    public int BoosterID {
        get { return boosterId; }
    }

    /// <summary>
    /// Changes colour without resetting elapsed, so an active highlight switches at its current
    /// strength; an unknown booster keeps the old colour.
    /// </summary>
    public void Switch(int boosterId) {
        this.boosterId = boosterId;
        PersonsConfig cfg = owner.Config;
        if (cfg != null) {
            PersonsConfig.BoosterDesc boosterDesc = cfg.GetBoosterDesc(boosterId);
            if (boosterDesc != null) {
                color = boosterDesc.color;
            }
        }
    }
    #endregion
}
