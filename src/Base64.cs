using System;
using System.Collections.Generic;
using System.Text;

class Base64
{
    #region Constants

    /// <summary>
    /// Index 64 is the padding character '=', which lets encode and decode use 64 as the "no data"
    /// marker.
    /// </summary>
    private const String BASE64_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";
	public const String version = "1.0.0";

    #endregion

    #region Public Methods

	/**
	 * Encode string to Base64.
	 * 
	 * @method encode
	 * @param data {String} The string to encode.
	 * @return Base64 encoded string.
	 */
	public static String encode(String data)
	{
		Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
		return encodeByteArray(bytes);
	}

	public static String encodeByteArray(Byte[] data)
	{
		String encoded = String.Empty;
		UInt32[] inGroup = new UInt32[4];
		UInt32[] outGroup = new UInt32[4];

		// Each pass takes up to 3 input bytes and emits 4 characters; for example 5 bytes give 2
		// groups, or 8 characters.
		for (int i = 0; i < data.Length; )
		{
			int j;
			if (data.Length-i < 3)
				j = data.Length-i;
			else
				j = 3;

			// Unused input slots must be zero so the last partial group shifts in no stale bits
			// from the previous group.
			for (int k = 0; k < inGroup.Length; k++)
				inGroup[k] = 0;

			for (int k = 0; k < j; k++)
				inGroup[k] = data[i+k];

			i += j;

			outGroup[0] = (inGroup[0] & 0xFC) >> 2;
			outGroup[1] = (inGroup[0] & 0x03) << 4 | inGroup[1] >> 4;
			outGroup[2] = (inGroup[1] & 0x0F) << 2 | inGroup[2] >> 6;
			outGroup[3] = (inGroup[2] & 0x3F);

			/* Fill empty items with padding char */
			for (int k = j; k < 3; k++)
			{
				// One missing byte pads the last output slot and two pad the last two, so "M"
				// encodes as "TQ==".
				outGroup[k+1] = 64;
			}

			for (int k = 0; k < outGroup.Length; k++)
			{
				int val = (int)outGroup[k];
				if (val >= 0 && val < BASE64_CHARS.Length)
					encoded += BASE64_CHARS[val];
			}
		}
		return encoded;
	}

	/**
	 * Decode a base 64 string to UTF-8 string.
	 * 
	 * @param data The string to decode.
	 * @return string of decoded data.
	 */
	public static String decode(String data)
	{
		Byte[] bytes = decodeToByteArray(data);
		return System.Text.Encoding.UTF8.GetString(bytes);
	}

	/**
	 * Decode a base 64 string to byte array.
	 * 
	 * @param data The string to decode.
	 * @return Byte[] of decoded data.
	 */
	public static Byte[] decodeToByteArray(String data)
	{
		List<Byte> b = new List<Byte>();
		Byte[] inGroup  = new Byte[4];
		Byte[] outGroup = new Byte[3];

		// Input is assumed to come in whole 4-character groups; a shorter tail reuses slots left
		// over from the previous group.
		for (int i = 0; i < data.Length; i += 4)
		{
			for (int k = 0; k < 4 && i+k < data.Length; k++)
			{
				// A character outside the alphabet gives IndexOf -1, which the cast turns into
				// 255.
				inGroup[k] = (Byte)BASE64_CHARS.IndexOf(data[i+k]);
			}

			outGroup[0] = (Byte)((inGroup[0] << 2) + ((inGroup[1] & 0x30) >> 4));
			outGroup[1] = (Byte)(((inGroup[1] & 0x0F) << 4) + ((inGroup[2] & 0x3C) >> 2));
			outGroup[2] = (Byte)(((inGroup[2] & 0x03) << 6) + inGroup[3]);

			for (int k = 0; k < outGroup.Length; k++)
			{
				// Padding in slot k+1 means output byte k and all later bytes of this group are
				// not real data.
				if (inGroup[k+1] == 64) break;
				b.Add(outGroup[k]);
			}
		}
		return b.ToArray();
	}


    #endregion
}
