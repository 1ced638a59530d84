/*
 * Debug helpers that report through the logger: a texture memory estimate (also run by pressing T
 * during Update), a material listing, named wall-clock timers and a device info dump.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

class Profiler: IGameManager
{
    private Dictionary<string, DateTime> timers = new Dictionary<string, DateTime>(); 
    public Profiler( ILogger logger ) :
        base( logger )
    {
    }

    public void SampleTextures()
    {
        float totalSize = 0.0f;
        // Includes every loaded Texture2D, not only those in the current scene.
        Texture2D[] textures = Resources.FindObjectsOfTypeAll<Texture2D>();
        for (int i=0; i<textures.Length; ++i)
        {
            Texture2D tex = textures[i];
            if (tex == null)
            {
                continue;
            }

            ILogger.Instance.Send("Texture name = " + tex.name + ", width = " + tex.width + ", height = " + tex.height + ", format = " + tex.format);

            // Despite its name, this holds bytes per texel. Formats not listed stay at 0 and are
            // left out of the total.
            float bitNumber = 0;
            switch (tex.format)
            {
                    //4 bit per texel
                case TextureFormat.DXT1:
                    bitNumber = 0.5f;
                    break;

                //8 bit per texel
                case TextureFormat.Alpha8:
                case TextureFormat.DXT5:
                    bitNumber = 1;
                    break;

                //16 bit per texel
                case TextureFormat.ARGB4444:
                case TextureFormat.RGB24:
                case TextureFormat.RGBA4444:
                case TextureFormat.PVRTC_RGB4:
                case TextureFormat.PVRTC_RGBA4:
                    bitNumber = 2;
                    break;

                //32 bit per texel
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                    bitNumber = 4;
                    break;

                    //2 bit per texel
                case TextureFormat.PVRTC_RGB2:
                case TextureFormat.PVRTC_RGBA2:
                    bitNumber = 0.25f;
                    break;
            }

            
            if (bitNumber == 0)
                continue;

            // A 1024x1024 RGBA32 texture adds 1024*1024*4 = 4,194,304, which the final division
            // reports as 4 MB.
            totalSize += tex.width * tex.height * bitNumber;
        } 
        ILogger.Instance.Send("Texture memory usage = " + totalSize / (1024 * 1024) + " MB");
    }

    public void SampleMaterials()
    {
        Material[] materials = Resources.FindObjectsOfTypeAll<Material>();
        for (int i = 0; i < materials.Length; ++i )
        {
            Material mat = materials[i];
            if (mat == null)
            {
                continue;
            }
            ILogger.Instance.Send("Material name = " + mat.name);
        }
        ILogger.Instance.Send("Total count = " + materials.Length);
    }

    /// <summary>
    /// Starting a name that already exists restarts it from now instead of failing on a duplicate
    /// key.
    /// </summary>
    public void AddTimer(string name)
    {
        ILogger.Instance.Send("Timer " + name + " started");
        if (!timers.ContainsKey(name))
        {
            timers.Add(name, DateTime.Now);
        }
        else
        {
            timers[name] = DateTime.Now;
        }
    }

    public TimeSpan GetTime(string name)
    {
        // An unknown or deleted name reads as zero elapsed time rather than throwing.
        if (!timers.ContainsKey(name))
            return TimeSpan.Zero;
        return DateTime.Now - timers[name];
    }

    public void PrintTime(string name)
    {
        // Only reports the time; the timer keeps running until DelTimer removes it or AddTimer
        // restarts it.
        TimeSpan time = GetTime(name);
        ILogger.Instance.Send("Timer " + name + " stopped. Time = " + time.TotalMilliseconds + " ms");
    }

    public void DelTimer(string name)
    {
        timers.Remove(name);
    }

    public override void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding T samples once.
        if (UnityEngine.Input.GetKeyDown(KeyCode.T))
        {
            SampleTextures();
        }
    }

    public void DisplaySystemInfo() {
        ILogger.Instance.Send( "Support shadows = " + SystemInfo.supportsShadows );
        ILogger.Instance.Send( "Device model = " + SystemInfo.deviceModel );
        ILogger.Instance.Send( "Memory size = " + SystemInfo.systemMemorySize );
        ILogger.Instance.Send( "OS = " + SystemInfo.operatingSystem );
    }
}
