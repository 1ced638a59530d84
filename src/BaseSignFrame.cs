/// <summary>
/// Base class for lobby sign frames that fade out through an Animator. FadeOut resets a timer. Each
/// Update then sets the animator's "End" flag and adds frame time, returning false once more than
/// one second has built up. Without a fade it clears the flag.
/// </summary>
internal abstract class BaseSignFrame : GuiFrame {
	public BaseSignFrame(FormManager formManager)
		: base(formManager) {
	}
	public override GuiSceneType Scene {
		get {
			return GuiSceneType.Lobby;
		}
	}
	public GuiControl Owner { get; set; }

	public abstract SignType Sign { get; }
	public void FadeOut() {
		fadeTime = 0;
		fadeOut = true;
	}

	protected override void InitFormControls() {
		if (Root != null) {
			animator = Root.GetComponent<UnityEngine.Animator>();
		}
	}

	public bool Update() {
		if (fadeOut) {
			if (fadeTime > 1) {
				return false;
			}
			else {
				if (animator != null) {
					animator.SetBool("End", true);
				}
				fadeTime += UnityEngine.Time.deltaTime;
			}
		}
		else {
			if (animator != null) {
				animator.SetBool("End", false);
			}
		}

		return true;
	}

	private float fadeTime = 0;
	private bool fadeOut = false;
	private UnityEngine.Animator animator;
}
