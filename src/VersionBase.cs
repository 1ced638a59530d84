/*
 * Holds a static map from resource path to version string, filled from key=value text. Unknown
 * paths get "0".
 */
using System.Collections.Generic;
using System.IO;

class VersionBase
{
    const char _SPLIT_CHAR = '=';
    
    static Dictionary<string, string> versions = new Dictionary<string, string>();

    public static void ImportFromText(string text)
    {
        // Cleared first, so an import that throws partway through leaves only the lines read
        // before the bad one.
        versions.Clear();
        using (StringReader reader = new StringReader(text))
        {
            string line;
            do
            {
                line = reader.ReadLine();
                if (line != null)
                {
                    // "a/b=3" gives key "a/b" and value "3". A line without '=' or a repeated key
                    // throws, and VersionLoader catches that.
                    string[] ent = line.Split('=');
                    versions.Add(ent[0], ent[1]);
                    Sos.Debug("Hash ~ " + ent[0] + ":" + ent[1]);   
                }
            } while (line !=null);
        }
    }

    public static string GetVersion(string resourcePath)
    {
        string r;
        if (versions.TryGetValue(resourcePath, out r))
        {
            return r;
        }
        return "0";
    }
}
