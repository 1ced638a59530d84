/*
 * Reads the build version text from a Resources asset and compares dot-separated version strings
 * numerically.
 */
using System;
using UnityEngine;


class BuildVersionReader
{
    PathBuilder _pathBuilder;

    public BuildVersionReader( PathBuilder pathBuilder )
    {
        _pathBuilder = pathBuilder;
    }

    public string Read()
    {
        // A missing asset yields an empty string; whitespace and newlines around the asset text
        // are trimmed.
        TextAsset ta = Resources.Load( _pathBuilder.GetBuildVersionPath() ) as TextAsset;
        string ver = string.Empty;

        if( ta != null )
        {
            ver = ta.text.Trim();
        }

        return ver;
    }

    /// <summary>
    /// Extends easyVersionCompare by breaking a tie with the third component. 1.2.10 against 1.2.9
    /// gives 1 because the parts are parsed as integers. If either third part is missing or not a
    /// number, the tie of 0 stands.
    /// </summary>
    public static int strongVersionCompare( string ver1, string ver2 )
    {
        if( string.IsNullOrEmpty( ver1 ) ||
            string.IsNullOrEmpty( ver2 ) )
        {
            return 0;
        }

        int res = easyVersionCompare( ver1, ver2 );
        
        if( res == 0 )
        {
            try
            {
                string[] ver1Parts = ver1.Split('.');
                string[] ver2Parts = ver2.Split('.');
                
                int u1 = int.Parse( ver1Parts[2] ) ;
                int u2 = int.Parse( ver2Parts[2] ) ;
                
                if( u1 == u2 )
                {
                    return 0;
                }
                else
                {
                    return ( u1 > u2 ? 1 : -1 );
                }
            }
            catch
            {
                
            }
        }
        
        return res;
    }

    /// <summary>
    /// Compares major, then minor, as integers and returns 1, -1 or 0; null, empty or unparsable
    /// input gives 0. The minor part is parsed only when the majors match, so 2.x against 1.5 still
    /// gives 1.
    /// </summary>
    public static int easyVersionCompare( string ver1, string ver2 )
    {
        if( string.IsNullOrEmpty( ver1 ) ||
            string.IsNullOrEmpty( ver2 ) )
        {
            return 0;
        }
        
        try
        {         
            string[] ver1Parts = ver1.Split('.');
            string[] ver2Parts = ver2.Split('.');
            
            int v1 = int.Parse( ver1Parts[0] ) ;
            int v2 = int.Parse( ver2Parts[0] ) ;
        
            if( v1 == v2 )
            {
                int s1 = int.Parse( ver1Parts[1] ) ;
                int s2 = int.Parse( ver2Parts[1] ) ;
                
                if( s1 == s2 )
                {
                    return 0;
                }
                else
                {
                    return ( s1 > s2 ? 1 : -1 );
                }
            }
            else
            {
                return ( v1 > v2 ? 1 : -1 );
            }
        }
        catch
        {
            
        }
        
        return 0;
    }
}
