// Stand-in for the uLink network middleware (uLink): BitStream reading and writing of the engine's math types.
using UnityEngine;

namespace uLink
{
	public partial class BitStream
	{
		public void WriteVector2(Vector2 value)
		{
			WriteSingle(value.x);
			WriteSingle(value.y);
		}

		public Vector2 ReadVector2()
		{
			float x = ReadSingle();
			float y = ReadSingle();
			return new Vector2(x, y);
		}

		public void WriteVector3(Vector3 value)
		{
			WriteSingle(value.x);
			WriteSingle(value.y);
			WriteSingle(value.z);
		}

		public Vector3 ReadVector3()
		{
			float x = ReadSingle();
			float y = ReadSingle();
			float z = ReadSingle();
			return new Vector3(x, y, z);
		}

		public void WriteVector4(Vector4 value)
		{
			WriteSingle(value.x);
			WriteSingle(value.y);
			WriteSingle(value.z);
			WriteSingle(value.w);
		}

		public Vector4 ReadVector4()
		{
			float x = ReadSingle();
			float y = ReadSingle();
			float z = ReadSingle();
			float w = ReadSingle();
			return new Vector4(x, y, z, w);
		}

		public void WriteQuaternion(Quaternion value)
		{
			WriteSingle(value.x);
			WriteSingle(value.y);
			WriteSingle(value.z);
			WriteSingle(value.w);
		}

		public Quaternion ReadQuaternion()
		{
			float x = ReadSingle();
			float y = ReadSingle();
			float z = ReadSingle();
			float w = ReadSingle();
			return new Quaternion(x, y, z, w);
		}

		public void WriteColor(Color value)
		{
			WriteSingle(value.r);
			WriteSingle(value.g);
			WriteSingle(value.b);
			WriteSingle(value.a);
		}

		public Color ReadColor()
		{
			float r = ReadSingle();
			float g = ReadSingle();
			float b = ReadSingle();
			float a = ReadSingle();
			return new Color(r, g, b, a);
		}

		static partial void RegisterEngineTypes()
		{
			Builtin<Vector2>((s, v) => s.WriteVector2(v), s => s.ReadVector2());
			Builtin<Vector3>((s, v) => s.WriteVector3(v), s => s.ReadVector3());
			Builtin<Vector4>((s, v) => s.WriteVector4(v), s => s.ReadVector4());
			Builtin<Quaternion>((s, v) => s.WriteQuaternion(v), s => s.ReadQuaternion());
			Builtin<Color>((s, v) => s.WriteColor(v), s => s.ReadColor());
		}
	}
}
