/*
 * Computes an Adler-32 checksum over a byte range, continuing from the checksum passed in as
 * adler. s1 sums the bytes and s2 sums the successive s1 values. Both sums are reduced modulo BASE
 * after each block of at most NMAX bytes, so the sums never grow without bound between reductions.
 */
namespace Jalvivio.Common.Utils.Zlib
{
	/// <summary>
	/// <para>
	/// Because Java does not have unsigned integers, it is necessary to write a few helper_functions to
	/// emulate unsigned integer math.
	/// </para><para>
	/// <code>
	/// myInt & 0xffff  // ==> myInt % 65536
	/// myInt & 0xff    // ==> myInt % 256
	/// </code>
	/// </para>
	/// </summary>
	sealed class Adler32 
	{
		private const int BASE  = 65521; /* largest prime smaller than 65536 */
		/// <summary>
		/// Maximum number of bytes added before s1 and s2 are reduced by BASE again.
		/// </summary>
		private const int NMAX  = 5552;

		//imported from adler32.c in zlib 1.2.1
		internal long adler32(long adler, byte[] buf, int index, int len)
		{
			// A null buffer returns 1, which is the starting Adler value (s1 = 1, s2 = 0),
			// regardless of adler.
			if (buf == null) { return 1L; }

			long s1 = adler & 0xffff;
			long s2 = (adler >> 16) & 0xffff;

			while (len > 0) {
				int k = len < NMAX ? len : NMAX;
				len -= k;
				// The loop is unrolled by 16 bytes; the do-while below handles the 0 to 15 bytes
				// left in the block.
				while (k >= 16) {
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					s1 += (buf[index++] & 0xff); s2 += s1;
					k -= 16;
				}
				if (k != 0) {
					do {
						s1 += buf[index++] & 0xff; s2 += s1;
					}
					while (--k != 0);
				}
				s1 %= BASE;
				s2 %= BASE;
			}
			// Packs the result with s2 in the high 16 bits and s1 in the low 16 bits, the same
			// layout that is unpacked at the top of the method.
			return ((s2 << 16) | s1);
		}
	}
}
