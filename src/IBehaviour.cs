/*
 * Sets out the shared lifecycle of an entity behaviour. Create or Restart binds the owner, Update
 * returns whether to keep running, and Dispose clears the played and interrupted flags so the
 * object can be reused. CheckCompleted, Interrupt and CanInterrupt let subclasses end when their
 * animator state ends or an allowed interrupt arrives.
 */
using UnityEngine;

abstract class IBehaviour {
    protected Entity owner;
    protected bool isPlayed;
    protected bool isInterruped;

    protected IBehaviour() {}

    abstract public BehaviourType Type { get; }

    virtual public void Create(Entity owner) {
        this.owner = owner;
    }

    virtual public void Restart(Entity owner) {
        this.owner = owner;
    }

    virtual public bool Update() { return false; }

    virtual public void FixedUpdate() {}

    virtual public void LateUpdate() { }

    protected Entity GetOwner() { return owner; }

    virtual public void Dispose() {
        isInterruped = false;
        isPlayed = false;
    }

    virtual public int Layer {
        get { return 0; }
    }

    virtual public bool Looped {
        get { return false; }
    }

    /// <summary>
    /// isPlayed latches once the layer shows stateName, and completion is reported only after the
    /// layer has then left it, so frames before the state is entered do not count. A missing owner
    /// or animator, or an interrupt, also counts as complete.
    /// </summary>
    protected bool CheckCompleted(string stateName) {
        Entity owner = GetOwner();
        if (owner == null) {
            return true;
        }

        var animator = owner.Animator;
        if (animator == null) {
            return true;
        }

        var state = animator.GetCurrentAnimatorStateInfo(Layer);
        if (state.IsName(stateName)) {
            isPlayed = true;
        }
        if (isPlayed && !state.IsName(stateName)) {
            return true;
        }

        if (isInterruped) {
            return true;
        }

        return false;
    }

    virtual public void Render() { }

    virtual public bool BeginDestroy() {
        return true;
    }

    virtual public void Interrupt(BehaviourType reason) {
        if (CanInterrupt(reason)) {
            isInterruped = true;
        }
    }

    /// <summary>
    /// By default nothing can interrupt, so Interrupt is ignored unless a subclass overrides this.
    /// </summary>
    virtual protected bool CanInterrupt(BehaviourType reason) {
        return false;
    }

    virtual public bool CanPlay(BehaviourType state) {
        return true;
    }

    virtual public void OnShowForm(FormType formType) {}
    virtual public void OnHideForm(FormType formType) {}
    virtual public void OnFocus(bool focus) {}
    virtual public void OnChatShow() {}
    virtual public void OnChatHide() {}
    virtual public void OnTutorialShow() {}
    virtual public void OnTutorialHide() {}
    virtual public void ExecuteEvent(AnimationEventType e, AnimationEventParam param) {}
}
