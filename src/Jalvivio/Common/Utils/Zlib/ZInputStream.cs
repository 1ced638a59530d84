using System;
using System.IO;
using System.IO.Compression;

namespace Jalvivio.Common.Utils.Zlib
{
	/// <summary>
	/// Read-only stream that inflates zlib data (RFC 1950: header, deflate data, Adler-32) read from
	/// the stream beneath it. Read() gives one inflated byte at a time and -1 at the end.
	/// </summary>
	class ZInputStream : Stream
	{
		private readonly ZLibStream inflater;

		public ZInputStream(Stream input)
		{
			inflater = new ZLibStream(input, CompressionMode.Decompress);
		}

		/// <summary>
		/// Next inflated byte, or -1 at the end of the data.
		/// </summary>
		public int Read()
		{
			return inflater.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return inflater.Read(buffer, offset, count);
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				inflater.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
