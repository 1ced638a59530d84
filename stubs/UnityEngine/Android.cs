// Stand-in for the Unity engine (UnityEngine): the bridge to Android's Java classes. No Java runs here, so a Java class is never found.
using System;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		protected AndroidJavaObject()
		{
		}

		public AndroidJavaObject(string className, params object[] args)
		{
			throw NotFound(className);
		}

		internal static AndroidJavaException NotFound(string className)
		{
			return new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		public void Call(string methodName, params object[] args)
		{
			throw NotFound(methodName);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			throw NotFound(methodName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			throw NotFound(methodName);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			throw NotFound(methodName);
		}

		public FieldType Get<FieldType>(string fieldName)
		{
			throw NotFound(fieldName);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			throw NotFound(fieldName);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			throw NotFound(className);
		}
	}
}
