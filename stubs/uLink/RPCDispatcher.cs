// Stand-in for the uLink network middleware (uLink): finds an RPC by name among the [RPC] methods of an object's components and calls it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace uLink
{
	internal static class RPCDispatcher
	{
		private static readonly Dictionary<string, MethodInfo> _cache = new Dictionary<string, MethodInfo>();

		/// <summary>True for a method marked with an attribute named RPC (UnityEngine.RPC or uLink's).</summary>
		internal static bool IsRPC(MethodInfo method)
		{
			foreach (object attribute in method.GetCustomAttributes(true))
			{
				string name = attribute.GetType().Name;
				if (name == "RPC" || name == "RPCAttribute")
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The [RPC] method named <paramref name="rpcName"/> that takes <paramref name="argCount"/> values, with or without a trailing message-info parameter.</summary>
		internal static MethodInfo Find(Type type, string rpcName, int argCount, Type infoType)
		{
			string key = type.AssemblyQualifiedName + ":" + rpcName + ":" + argCount + ":" + infoType.Name;
			lock (_cache)
			{
				MethodInfo found;
				if (_cache.TryGetValue(key, out found))
				{
					return found;
				}
				for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != rpcName || !IsRPC(m))
						{
							continue;
						}
						ParameterInfo[] ps = m.GetParameters();
						bool withInfo = ps.Length == argCount + 1 && ps[argCount].ParameterType == infoType;
						if (ps.Length == argCount || withInfo)
						{
							found = m;
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
				_cache[key] = found;
				return found;
			}
		}

		internal static int Invoke(GameObject target, string rpcName, object[] args, NetworkMessageInfo info)
		{
			return Invoke(target, rpcName, args, info, typeof(NetworkMessageInfo));
		}

		internal static int Invoke(GameObject target, string rpcName, object[] args, NetworkP2PMessageInfo info)
		{
			return Invoke(target, rpcName, args, info, typeof(NetworkP2PMessageInfo));
		}

		/// <summary>Calls the RPC on every component of the object that has it; returns how many did. None is logged as an error.</summary>
		private static int Invoke(GameObject target, string rpcName, object[] args, object info, Type infoType)
		{
			if (target == null)
			{
				return 0;
			}
			args = args ?? new object[0];
			int called = 0;
			foreach (UnityEngine.MonoBehaviour component in target.GetComponents<UnityEngine.MonoBehaviour>())
			{
				if (component == null)
				{
					continue;
				}
				MethodInfo method = Find(component.GetType(), rpcName, args.Length, infoType);
				if (method == null)
				{
					continue;
				}
				object[] call = args;
				if (method.GetParameters().Length == args.Length + 1)
				{
					call = new object[args.Length + 1];
					Array.Copy(args, call, args.Length);
					call[args.Length] = info;
				}
				try
				{
					method.Invoke(method.IsStatic ? null : component, call);
				}
				catch (TargetInvocationException ex)
				{
					NetworkLog.Error(NetworkLogFlags.None, "RPC ", rpcName, " failed: ", ex.InnerException);
				}
				called++;
			}
			if (called == 0)
			{
				NetworkLog.Error(NetworkLogFlags.None, "RPC ", rpcName, " with ", args.Length, " arguments has no receiver on ", target.name);
			}
			return called;
		}
	}
}
