/*
 * Static helpers for a Unity client: reverse lookup of animator state hashes, animator debug
 * logging, duration formatting with pooled StringBuilders, colour unpacking and a platform-to-mode
 * string. It also keeps track of sign frames attached to GUI controls; callers own the list of
 * frames and pass it in to each call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

static class Utils
{
	/// <summary>
	/// Offset added by GetLobbyHackPosition, which moves a point 100 units down on the y axis.
	/// </summary>
	private static Vector3 LobbyHackPosition = new Vector3( 0.0f, -100.0f, 0.0f );

	/// <summary>
	/// Full state paths that GetState hashes; a state missing from this list is reported as
	/// UNDEFINITE.
	/// </summary>
	private static List <string> personStates = new List <string> () { 
			"Base Layer.Idle",
			"Base Layer.Run",
			"Base Layer.Idle1",
			"Base Layer.Idle2",
			"Base Layer.Idle3",
			"Base Layer.FallBackUp",
			"Base Layer.FallFrontUp",
			"Base Layer.Death0",
            "Base Layer.Death0Loop",
			"Base Layer.Death1",
            "Base Layer.Death1Loop",
	};

	public static string GetState( int hash )
	{
		// Hashes each name on every call and returns the first one whose hash matches.
		for ( int i = 0; i < personStates.Count; ++ i )
			if ( Animator.StringToHash( personStates[i] ) == hash )
				return personStates[i];
		
		return "UNDEFINITE";
	}

	public static Vector3 GetLobbyHackPosition( Vector3 position )
	{
		return position + LobbyHackPosition;
	}

	public static void LogState( AnimatorStateInfo asi, String prefixString )
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder( 200 );

		// A null or empty prefix is left out.
		if ( prefixString != null && !prefixString.Equals( String.Empty ) )
			sb.Append( prefixString );

		sb.Append( "state : time from start = " );
		sb.AppendLine( Time.time.ToString() );

		sb.Append( "    nameHash : " );
		sb.AppendLine( asi.nameHash.ToString() );

		sb.Append( "    length : " );
		sb.AppendLine( asi.length.ToString() );

		sb.Append( "    normalized time : " );
		sb.AppendLine( asi.normalizedTime.ToString() );

		Sos.Debug( sb.ToString() );
	}

	public static void LogAnimator( Animator animator )
	{
		if ( animator != null )
		{
			// This overload always inspects layer 0; the overload below takes the layer as a
			// parameter.
			AnimatorStateInfo asi     = animator.GetCurrentAnimatorStateInfo( 0 );
			bool              inTrans = animator.IsInTransition( 0 );

			LogState( asi, "Current " );

			// The next state and the transition progress exist only while a transition runs, so
			// they are logged only then.
			if ( inTrans )
			{
				AnimatorStateInfo asiNext = animator.GetNextAnimatorStateInfo( 0 );
				LogState( asiNext, "Next " );

				AnimatorTransitionInfo ati = animator.GetAnimatorTransitionInfo ( 0 );
				Sos.Debug( "transition normalizedTime = " + ati.normalizedTime );
			}
		}
	}

	public static void LogAnimator( Animator animator, int layer )
	{
		if ( animator != null )
		{
			AnimatorStateInfo asi     = animator.GetCurrentAnimatorStateInfo( layer );
			bool              inTrans = animator.IsInTransition( layer );

			LogState( asi, "Current " );

			if ( inTrans )
			{
				AnimatorStateInfo asiNext = animator.GetNextAnimatorStateInfo( layer );
				LogState( asiNext, "Next " );

				AnimatorTransitionInfo ati = animator.GetAnimatorTransitionInfo ( layer );
				Sos.Debug( "transition normalizedTime = " + ati.normalizedTime );
			}
		}
	}

    public static string getDateTime(int timeSec, bool days = true, bool hours = true, bool minutes = true, bool seconds = true, bool showZero = true)
    {
        return getDateTime(timeSec, days, hours, minutes, seconds, showZero, false);
    }

    /// <summary>
    /// Splits a non-negative second count into days, hours, minutes and seconds, zero-padding each
    /// to two digits; a negative count returns an empty string. For 3725 with every flag set and no
    /// space, this gives 00:01:02:05. With showZero false the day part is omitted, giving 01:02:05.
    /// </summary>
    public static string getDateTime(int timeSec, bool days, bool hours, bool minutes, bool seconds, bool showZero, bool addSpace)
    {
        int rndTimeSec = timeSec;
        string result = string.Empty;
        string space = string.Empty;
        if (addSpace)
        {
            space = " ";
        }
        if (timeSec < 0)
        {
            return result;
        }
		// The builder goes back to the pool only after ToString, because Back clears its contents.
		System.Text.StringBuilder sb = ObjectPoolSB.GetObject();
        int rndDays = rndTimeSec / (24 * 3600);
        int rndHours = (rndTimeSec / (3600)) % 24;
        int rndMinutes = (rndTimeSec / (60)) % 60;
        int rndSeconds = (rndTimeSec / (1)) % 60;



        if (days)
        {
            if (rndDays > 0)
            {
				// Days are not padded and get a d suffix: 90061 seconds gives 1d:01:01:01, or 1d :
				// 01 : 01 : 01 with addSpace.
				sb.AppendFormat( "{0}d{1}:{1}", rndDays, space );
            }
            else if (showZero)
            {
				sb.AppendFormat( "00{0}:{0}", space );
            }
        }

        if (hours)
        {
            if (rndHours > 0)
            {
                if (rndHours > 9)
                {
					sb.AppendFormat( "{0}{1}:{1}", rndHours, space );
                }
                else
                {
					sb.AppendFormat( "0{0}{1}:{1}", rndHours, space );
                }
            }
            else if (showZero || rndDays > 0)
            {
				// A zero hour part is still written when the day count is non-zero. Likewise, with
				// showZero off, a zero minute part is written only when the hour count is
				// non-zero.
				sb.AppendFormat( "00{0}:{0}", space );
            }
        }

        if (minutes)
        {
            if (rndMinutes > 0)
            {
                if (rndMinutes > 9)
                {
					sb.AppendFormat( "{0}{1}:{1}", rndMinutes, space );
                }
                else
                {
					sb.AppendFormat( "0{0}{1}:{1}", rndMinutes, space );
                }
            }
            else if (showZero || rndHours > 0)
            {
				sb.AppendFormat( "00{0}:{0}", space );
            }
        }

        if (seconds)
        {
            if (rndSeconds >= 0)
            {
                if (rndSeconds > 9)
                {
					sb.Append( rndSeconds );
                }
                else
                {
					sb.AppendFormat( "0{0}", rndSeconds );
                }
            }
            else if ( showZero || rndMinutes > 0 )
            {
				sb.Append( "00" );
            }
        }
		result = sb.ToString();
		ObjectPoolSB.Back( sb );
        return result;
    }

	public static Color HexToColor( uint c )
	{
		// Expects 0xAARRGGBB. The alpha byte is read, but the three-argument Color constructor
		// leaves alpha at 1. 0xFF3366CC gives r 0.2, g 0.4 and b 0.8.
		float _a = ( c & 0xff000000 ) >> 24;
		float _r = ( c & 0x00ff0000 ) >> 16;
		float _g = ( c & 0x0000ff00 ) >> 8;
		float _b = ( c & 0x000000ff );
		
		return new Color( _r / 255.0F, _g / 255.0F, _b / 255.0F );
	}

    public static string ComputeShotSignature( int cmdid )
    {
        return string.Empty;
    }

    public static string GetGameMod()
    {
        // Maps the running platform to a client mode string; both editors give editor, and any
        // other platform gives an empty string.
        switch ( Application.platform )
        {
            case RuntimePlatform.IPhonePlayer:   return "clientios";
            case RuntimePlatform.Android:        return "clientand";
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsWebPlayer: return "clientwin";
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXWebPlayer: return "clientmac";
            case RuntimePlatform.LinuxPlayer: return "clientnix";
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor: return "editor";
            default: return string.Empty;
        }
    }

	/// <summary>
	/// Returns the first non-null frame that matches both the owner and the sign type, or null.
	/// </summary>
	public static BaseSignFrame FindSign( List <BaseSignFrame> signFrames, GuiControl owner, SignType frameType )
	{
		for ( int i = 0; i < signFrames.Count; ++i )
		{
			BaseSignFrame item = signFrames[i];
			if ( item == null )
				continue;
			
			if ( item.Owner == owner && item.Sign == frameType )
			{
				return item;
			}
		}
		
		return null;
	}

	public static BaseSignFrame CreateSign( List <BaseSignFrame> signFrames, GuiControl owner, SignType frameType, FormManager formManager )
	{
		// Nothing is created for a null owner. The new frame is attached to the owner's transform,
		// enabled and appended, so the FindSign overloads can locate it.
		if ( owner != null )
		{
			BaseSignFrame item = CreateFrame( frameType, formManager );
			item.SetItemFrame( owner.transform );
			item.Owner = owner;
			item.Enable();
			signFrames.Add( item );
			
			return item;
		}
		
		return null;
	}

	private static BaseSignFrame CreateFrame( SignType frameType, FormManager formManager )
	{
		switch ( frameType )
		{
		case SignType.Percent:

			return new PercentFrame( formManager );

		case SignType.Exclamation:

			return new ExclamationFrame( formManager );

		case SignType.Question:

			return new QuestionFrame( formManager );

		default:

			return null;
		}
	}

	/// <summary>
	/// Matches on owner alone, so when an owner has several frames the earliest one in the list is
	/// returned.
	/// </summary>
	public static BaseSignFrame FindSign( List <BaseSignFrame> signFrames, GuiControl owner )
	{
		for ( int i = 0; i < signFrames.Count; ++i )
		{
			BaseSignFrame item = signFrames[i];
			if ( item == null )
				continue;
			
			if ( item.Owner == owner )
			{
				return item;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Acts only on the first frame owned by the control. Without fadeOut the frame is disposed and
	/// removed from the list; with fadeOut it only starts fading and stays in the list.
	/// </summary>
	public static void DestroySign( List <BaseSignFrame> signFrames, GuiControl owner, bool fadeOut )
	{
		for ( int i = 0; i < signFrames.Count; ++i )
		{
			BaseSignFrame item = signFrames[i];
			if ( item.Owner == owner )
			{
				if ( !fadeOut )
				{
					item.Dispose();
					signFrames.Remove( item );
				}
				else
				{
					item.FadeOut();
				}
				// Stopping right after the removal means the loop never goes on over the shifted
				// list.
				break;
			}
		}
	}
}
