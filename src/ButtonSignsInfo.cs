/*
 * Holds one sign per button and encodes it for uLink as an int count followed by (button, sign)
 * int pairs. DeSerialize reads the same layout back into a new instance.
 */
using System.Collections.Generic;

class ButtonSignsInfo
{
    private Dictionary<SignedButtonType, SignType> signs = new Dictionary<SignedButtonType,SignType>();

    public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {        
        ButtonSignsInfo info = (ButtonSignsInfo)value;
        stream.Write<int>(info.signs.Count);
        foreach (KeyValuePair<SignedButtonType, SignType> key in info.signs)
        {
            stream.Write<int>((int)key.Key);
            stream.Write<int>((int)key.Value);
        }
    }

    public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
        ButtonSignsInfo result = new ButtonSignsInfo();

        int cnt = stream.Read<int>();
        for (int i = 0; i < cnt; i++)
        {         
            SignedButtonType b = (SignedButtonType)stream.Read<int>();
            SignType s = (SignType)stream.Read<int>();
            // Add throws on a repeated button, so each button can appear only once in a stream.
            result.signs.Add(b, s);
        }
        return result;
    }


    public Dictionary<SignedButtonType, SignType> Signs
    {
        get { return signs; }
        set { signs = value; }
    }

}
