/*
 * Maps keyboard and mouse input to UserInputManager's controls by reading rebindable hotkeys from
 * config.Settings through Unity's Input class. Movement and CanAttack use GetKey, so they report
 * true while a key is held. One-shot actions use GetKeyDown, so they fire only on the frame the
 * key goes down. OnShowLoadScreen stores a flag that Pause and Chat read. Each Need* check returns
 * false while a tutorial is active. Rotation is always allowed, but RotateXZ is zero.
 */
using Jboy;
using uLink;
using UnityEngine;

internal class WebUserInputManager : UserInputManager
{
	public WebUserInputManager(EntityManager entityManager, BehavioursPool behaviours, ILogger logger, AppConfig config, FxManager fxManager)
		: base(entityManager, behaviours, logger, config, fxManager)
	{
	}

	public override bool CanMove
	{
		get
		{
			return Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveForward)) ||
				Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveBackward)) ||
				Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveLeft)) ||
				Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveRight));
		}
	}

	/// <summary>
	/// Builds a vector whose components are -1, 0 or 1: x from left and right, z from forward and
	/// backward. When both keys of a pair are held, right and forward win; for example, holding
	/// forward, backward and left gives (-1, 1).
	/// </summary>
	public override Vector2 MoveXZ
	{
		get
		{
			float x = 0f, z = 0f;

			bool movingToAnyDirection = Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveForward)) ||
				Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveBackward)) ||
				Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveLeft)) ||
				Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveRight));
			if (movingToAnyDirection)
			{
				bool movingForwardOrBackward = Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveForward)) ||
											   Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveBackward));
				if (movingForwardOrBackward)
				{
					z = Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveForward)) ? 1f : -1f;
				}
				else
				{
					z = 0f;
				}

				bool movingLeftOrRight = Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveLeft)) ||
											   Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveRight));
				if (movingLeftOrRight)
				{
					x = Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveRight)) ? 1f : -1f;
				}
				else
				{
					x = 0f;
				}
			}
			else
			{
				x = 0f;
				z = 0f;
			}

			return new Vector2(x, z);
		}
	}


	public override bool IsMobile
	{
		get { return false; }
	}

	public override bool CanRotate
	{
		get { return true; }
	}

	public override Vector2 RotateXZ
	{
		get { return Vector2.zero; }
	}

	public override bool CanAttack
	{
		get { return Input.GetKey(config.Settings.GetHotKey(Shortcuts.FirstWeapon)); }
	}

	/// <summary>
	/// Extra attack, reload and both potions use GetKeyDown, so holding the key triggers them only
	/// once per press.
	/// </summary>
	protected override void UpdateExtraAttack()
	{
		if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.SecondWeapon)))
		{
			ExtraAttack();
		}
	}

	protected override void UpdateReload()
	{
		if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.Reload)))
		{
			Reload();
		}
	}

	protected override void UpdateHealth()
	{
		if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.MediJet)))
		{
			UsePotion(PotionType.Health);
		}
	}

	protected override void UpdateEnergy()
	{
		if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.EnergyJet)))
		{
			UsePotion(PotionType.Energy);
		}
	}

	public override bool Pause
	{
		get
		{
			// Pause and Chat are ignored while the load screen flag is set.
			if (showLoadScreen == false)
				return Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.Pause));
			return false;
		}
	}

	public override bool Rating
	{
		get { return Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.Results)); }
	}

	public override bool Back
	{
		get { return Input.GetKeyDown(KeyCode.Escape); }
	}

	public override bool CreatePerson
	{
		get { return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter); }
	}

	public override bool Chat
	{
		get
		{
            if (showLoadScreen == false)
                return Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.Chat));
		    return false;
		}
	}


    /// <summary>
    /// Set only by OnShowLoadScreen and false by default, so Pause and Chat respond until a load
    /// screen is shown.
    /// </summary>
    bool showLoadScreen;
	public override void OnShowLoadScreen(bool show)
	{
        showLoadScreen = show;
	}

	protected override bool NeedMove(IJoystick joystick)
	{
		if (IsTutorialActive) return false;

		if (Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveForward)) ||
			Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveBackward)) ||
			Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveLeft)) ||
			Input.GetKey(config.Settings.GetHotKey(Shortcuts.MoveRight)))
		{
			return true;
		}
		return false;
	}

	protected override bool NeedAttack(IJoystick joystick)
	{
		if (IsTutorialActive) return false;

		// This check reads the left mouse button, while CanAttack reads the FirstWeapon hotkey. A
		// press still needs CheckIfPrimaryAttackAvailable to pass.
		if (Input.GetMouseButton(0))
		{
			return CheckIfPrimaryAttackAvailable();
		}
		return false;
	}

	protected override bool NeedRotate(IJoystick joystick)
	{
		if (IsTutorialActive) return false;

		// Only x is checked, so any vertical cursor position counts; for example, an x of -5
		// returns false.
		if (Input.mousePosition.x >= 0 &&
			Input.mousePosition.x <= Screen.width)
		{
			return true;
		}
		return false;
	}

	protected override bool NeedJump(IJoystick joystick)
	{
		if (IsTutorialActive) return false;

		if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.Jump)))
		{
			return true;
		}
		return false;
	}

}
