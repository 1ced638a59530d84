/*
 * Plays character sounds on a fixed set of AudioSource slots and keeps their volume matched to the
 * configured sound setting. Start fills the slots from children of a child named "Sounds". Update
 * syncs volumes once InitConfig has supplied a config and raycasts downward to record the ground
 * surface name. The public Play methods take either one AudioClip or a GameObject whose child
 * AudioSources supply a random clip, and PlayStep also picks the group named after the current
 * surface.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection; 

class PlaySoundController : MonoBehaviour
{
	public AudioSource Steps;
	public AudioSource Voice;
	public AudioSource Damage1;
	public AudioSource Damage2;
	public AudioSource Damage3;
	public AudioSource Cloth;
	public AudioSource ExtraWeapon;
	public AudioSource SoundPlayerOnly;

	private AppConfig config;
    private Transform cachedTransform;
    /// <summary>
    /// Surface name from the last ground hit, used by PlayStep to choose a clip group. Starts as
    /// "ground".
    /// </summary>
    private string currentSurface = "ground";
    public bool IsPlayer { get; set; }
	/// <summary>
	/// Cached copy of config.Settings.SoundValue, refreshed each frame before being pushed to the
	/// sources.
	/// </summary>
	private float soundValue = -1.0f;

    static Dictionary<string, int> sm;

    public void InitConfig(AppConfig cfg)
	{
		config = cfg;
    }

	/// <summary>
	/// Scans only the direct children of the first child named "Sounds", and only those tagged
	/// "AudioSource". A matching name replaces whatever the slot held, and a child without an
	/// AudioSource sets its slot to null. Unmatched slots keep their assigned values.
	/// </summary>
	void Start()
	{
        Transform sSounds = null;
        for(int i = 0; i < gameObject.transform.childCount; ++i)
        {
			Transform child = gameObject.transform.GetChild(i);
			if (child != null && child.name == "Sounds")
			{
				sSounds = child;
				break;
			}        
        }
        if(sSounds != null)
        {
			for(int i =0; i < sSounds.childCount; ++i)
			{
				Transform trSource = sSounds.GetChild(i);
				if(trSource != null && trSource.tag == "AudioSource")
				{
					switch (trSource.name) 
					{
						case "Steps":
							Steps = trSource.GetComponent<AudioSource>();
						break;
						case "Voice":
							Voice = trSource.GetComponent<AudioSource>();
						break;
						case "Damage1":
							Damage1 = trSource.GetComponent<AudioSource>();
						break;
						case "Damage2":
							Damage2 = trSource.GetComponent<AudioSource>();
						break;
						case "Damage3":
							Damage3 = trSource.GetComponent<AudioSource>();
						break;
						case "Cloth":
							Cloth = trSource.GetComponent<AudioSource>();
						break;
						case "ExtraWeapon":
							ExtraWeapon = trSource.GetComponent<AudioSource>();
						break;
						case "SoundPlayerOnly":
							SoundPlayerOnly = trSource.GetComponent<AudioSource>();
						break;
					}
				}
			}
		}
           
		cachedTransform = transform;
	}

	private void Update()
	{

		// Without a config, volumes are left alone. With one, any source whose volume differs from
		// the setting is reset every frame, so volume changes made elsewhere do not last.
		if(config != null)
		{
            if(soundValue != config.Settings.SoundValue)
            {
                soundValue = config.Settings.SoundValue;
            }

			if(Steps != null && Steps.volume != soundValue)
			{
				Steps.volume = soundValue;
			}
			if(Voice != null && Voice.volume != soundValue)
			{
				Voice.volume = soundValue;
			}
			if(Damage1 != null && Damage1.volume != soundValue)
			{
				Damage1.volume = soundValue;
			}
			if(Damage2 != null && Damage2.volume != soundValue)
			{
				Damage2.volume = soundValue;
			}
			if(Damage3 != null && Damage3.volume != soundValue)
			{
				Damage3.volume = soundValue;
			}
			if(Cloth != null && Cloth.volume != soundValue)
			{
				Cloth.volume = soundValue;
			}	
			if(ExtraWeapon != null && ExtraWeapon.volume != soundValue)
			{
				ExtraWeapon.volume = soundValue;
			}	
			if(SoundPlayerOnly != null && SoundPlayerOnly.volume != soundValue)
			{
				SoundPlayerOnly.volume = soundValue;
			}
		}


        if (cachedTransform != null)
        {
            // The ray starts one up-vector above the pivot and reaches 2 units down, so it finds
            // ground from about 1 unit above to 1 unit below the pivot. An upright pivot at y=0
            // casts from y=1 to y=-1.
            Vector3 start = cachedTransform.transform.position + cachedTransform.transform.up;
            Ray ray = new Ray(start, Vector3.down);
            RaycastHit hitInfo;
            bool hit = Physics.Raycast(ray, out hitInfo, 2, LayerUtils.GroundMask());

            if (hit)
            {
                string soundtype = Utils3D.GetSoundObjName(hitInfo.transform); 
                // An empty name from Utils3D.GetSoundObjName keeps the previous surface, as does a
                // frame with no hit.
                if (!string.IsNullOrEmpty(soundtype) && soundtype != currentSurface)
                {
                    currentSurface = soundtype;
                }
            }
        }
    }
	
	[Obfuscation(Exclude = true)]
	public void PlayStep(Object gameObj)
    {
        if (gameObj != null)
        {
            if (gameObj is AudioClip)
            {
                PlaySingleClip(gameObj as AudioClip, Steps);
            }
            else if (gameObj is GameObject)
            {
                GameObject prefabTransform = gameObj as GameObject;
                if (prefabTransform != null)
                {
                    Transform tran = Utils3D.FindTransformByName(prefabTransform.transform, currentSurface);
                    if (tran != null)
                        PlayRandomClip(tran.gameObject, Steps);
                }
            }
        }
    }

	[Obfuscation(Exclude = true)]
	public void PlayVoice(Object gameObj)
	{
        if (gameObj != null)
        {
            if (gameObj is AudioClip)
            {
                PlaySingleClip(gameObj as AudioClip, Voice);
            }
            else if (gameObj is GameObject)
            {
                PlayRandomClip(gameObj as GameObject, Voice);
            }
        }
    }

	[Obfuscation(Exclude = true)]
	public void PlayDamage1(Object gameObj)
	{
        if (gameObj != null)
        {
            if (gameObj is AudioClip)
            {
                PlaySingleClip(gameObj as AudioClip, Damage1);
            }
            else if (gameObj is GameObject)
            {
                PlayRandomClip(gameObj as GameObject, Damage1);
            }
        }
    }

	[Obfuscation(Exclude = true)]
	public void PlayDamage2(Object gameObj)
	{
        if (gameObj != null)
        {
            if (gameObj is AudioClip)
            {
                PlaySingleClip(gameObj as AudioClip, Damage2);
            }
            else if (gameObj is GameObject)
            {
                PlayRandomClip(gameObj as GameObject, Damage2);
            }
        }
    }

	[Obfuscation(Exclude = true)]
	public void PlayDamage3(Object gameObj)
	{
        if (gameObj != null)
        {
            if (gameObj is AudioClip)
            {
                PlaySingleClip(gameObj as AudioClip, Damage3);
            }
            else if (gameObj is GameObject)
            {
                PlayRandomClip(gameObj as GameObject, Damage3);
            }
        }
    }

	[Obfuscation(Exclude = true)]
	public void PlayCloth(Object gameObj)
	{
        if (gameObj != null)
        {
            if (gameObj is AudioClip)
            {
                PlaySingleClip(gameObj as AudioClip, Cloth);
            }
            else if (gameObj is GameObject)
            {
                PlayRandomClip(gameObj as GameObject, Cloth);
            }
        }
    }

	[Obfuscation(Exclude = true)]
	public void PlayExtraWeapon(Object gameObj)
	{
        if (gameObj != null)
        {
            if (gameObj is AudioClip)
            {
                PlaySingleClip(gameObj as AudioClip, ExtraWeapon);
            }
            else if (gameObj is GameObject)
            {
                PlayRandomClip(gameObj as GameObject, ExtraWeapon);
            }
        }
    }

    private void PlaySingleClip(AudioClip clip, AudioSource source)
    {
        if (clip != null)
        {
            PlaySound(clip, source);
        }
    }

    private void PlayRandomClip(GameObject gameObj, AudioSource source)
    {
        if (gameObj != null)
        {
            GameObject prefabTransform = gameObj;
            if (prefabTransform != null)
            {
                AudioClip clip = GetRandomClip(prefabTransform.transform);
                if (clip != null)
                {
                    PlaySound(clip, source);
                }
            }
        }
    }


    /// <summary>
    /// Only direct children with an AudioSource count, and only their clip is used; the clip is not
    /// played on them. Random.Range with int bounds excludes the upper bound, so with three sources
    /// index is 0, 1 or 2; with none, the count check returns null.
    /// </summary>
    AudioClip GetRandomClip(Transform obj)
	{
		List<AudioSource> list = new List<AudioSource>();
		if (obj != null)
		{
			for (int i = 0; i < obj.childCount; ++i)
			{
				Transform child = obj.GetChild(i);
				if (child != null && child.gameObject != null)
				{
                    AudioSource source = child.GetComponent<AudioSource>();
					if (source != null)
					{
						list.Add(source);
					}
				}
			}
		}

        AudioClip clip = null;
		int index = Random.Range(0, list.Count);
		if(list.Count > 0 && index < list.Count)
		{
			clip = (list[index] as AudioSource).clip;
		}
        return clip;
    }

	/// <summary>
	/// Sets the volume from config on each play, so InitConfig must have run before any clip
	/// reaches this point, since config is dereferenced here. Assigning clip and calling Play
	/// restarts the slot, cutting off whatever it was playing.
	/// </summary>
	void PlaySound(AudioClip clip, AudioSource source)
	{
		if (source == null || clip == null)
			return;

        source.volume = config.Settings.SoundValue;
		source.clip = clip;
		source.Play();
	}

	[Obfuscation(Exclude = true)]
	public void PlaySoundPlayerOnly(Object gameObj)
	{        
		if(IsPlayer)
		{
			if (gameObj is AudioClip)
			{
				PlaySingleClip(gameObj as AudioClip, SoundPlayerOnly);
			}
			else if (gameObj is GameObject)
			{
				PlayRandomClip(gameObj as GameObject, SoundPlayerOnly);
			}
		}        
	}
}
