// Stand-in for the Unity engine (UnityEngine): the bridge to Android's Java classes. No Java runs here: the game's own
// Java helpers are played by the plain device of AndroidDevice.cs; any other class is not found.
using System;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Java calls run by reflection on AndroidDevice's classes, and results that are not primitives
	/// or strings come back wrapped.
	/// </summary>
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		private object target;
		private Type type;

		protected AndroidJavaObject()
		{
		}

		public AndroidJavaObject(string className, params object[] args)
		{
			Bind(className);
			target = Activator.CreateInstance(type, args);
		}

		internal void Bind(string className)
		{
			type = AndroidDevice.FindClass(className);
			if (type == null)
				throw NotFound(className);
		}

		internal static AndroidJavaException NotFound(string className)
		{
			return new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		private object Invoke(string methodName, object instance, object[] args)
		{
			BindingFlags flags = BindingFlags.Public | (instance == null ? BindingFlags.Static : BindingFlags.Instance);
			MethodInfo method = type == null ? null : type.GetMethod(methodName, flags);
			if (method == null)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
			object result = method.Invoke(instance, args);
			if (result != null && !(result is string) && !result.GetType().IsPrimitive)
			{
				AndroidJavaObject wrapped = new AndroidJavaObject();
				wrapped.target = result;
				wrapped.type = result.GetType();
				return wrapped;
			}
			return result;
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, target, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return (ReturnType)Invoke(methodName, target, args);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(methodName, null, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return (ReturnType)Invoke(methodName, null, args);
		}

		/// <summary>
		/// Reads a field by calling a public method named "get" plus the field name, whereas Unity
		/// reads the Java field itself.
		/// </summary>
		public FieldType Get<FieldType>(string fieldName)
		{
			return (FieldType)Invoke("get" + fieldName, target, new object[0]);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return (FieldType)Invoke("get" + fieldName, null, new object[0]);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			Bind(className);
		}
	}
}
