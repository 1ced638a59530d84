// Stand-in for the uGameDB Riak client (uGameDB): buckets kept in this process's memory and in a file under its persistent data path, answers delivered from the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace uGameDB
{
	public delegate void OnResponseCallback<T>(T request);

	public enum Encoding
	{
		OctetStream = 0,
		Json = 1,
		Text = 2
	}

	public enum WriteMode
	{
		Default = 0,
		Normal = 1
	}

	public static class Quorum
	{
		/// <summary>The bucket's own default quorum; the project also passes it as uint.MaxValue - 4.</summary>
		public const uint Default = uint.MaxValue - 4;
	}

	public enum RequestErrorCode
	{
		None = 0,
		NotConnected = 1,
		NotFound = 2,
		InvalidArguments = 3
	}

	public class RequestError
	{
		public readonly RequestErrorCode code;
		public readonly string message;

		public RequestError(RequestErrorCode code, string message)
		{
			this.code = code;
			this.message = message;
		}

		public override string ToString()
		{
			return code + ": " + message;
		}
	}

	/// <summary>A request on one bucket; after the answer it holds the result or the error.</summary>
	public abstract class Request
	{
		public readonly Bucket bucket;
		private RequestError _error;

		protected Request(Bucket bucket)
		{
			this.bucket = bucket;
		}

		public bool isDone { get; internal set; }

		public bool isSuccessful
		{
			get { return isDone && _error == null; }
		}

		public RequestError GetError()
		{
			return _error;
		}

		internal void SetError(RequestErrorCode code, string message)
		{
			_error = new RequestError(code, message);
		}
	}

	public class GetRequest : Request
	{
		public readonly string key;
		internal object value;
		internal Encoding encoding;

		internal GetRequest(Bucket bucket, string key) : base(bucket)
		{
			this.key = key;
		}

		public Encoding GetEncoding()
		{
			return encoding;
		}

		/// <summary>The stored value as T; a string and its UTF-8 bytes convert into each other.</summary>
		public T GetValue<T>()
		{
			return Store.Convert<T>(value);
		}
	}

	public class SetRequest<T> : Request
	{
		public readonly string key;
		public readonly T value;
		public readonly Encoding encoding;

		internal SetRequest(Bucket bucket, string key, T value, Encoding encoding) : base(bucket)
		{
			this.key = key;
			this.value = value;
			this.encoding = encoding;
		}
	}

	public class GetKeysRequest : Request
	{
		internal List<string> keys = new List<string>();

		internal GetKeysRequest(Bucket bucket) : base(bucket)
		{
		}

		public IEnumerable<string> GetKeyEnumerable()
		{
			return keys;
		}
	}

	public class RemoveRequest : Request
	{
		public readonly string key;

		internal RemoveRequest(Bucket bucket, string key) : base(bucket)
		{
			this.key = key;
		}
	}

	/// <summary>
	/// The process's buckets: name → key → (value as text, encoding), read from buckets.json under
	/// the persistent data path at the first request and written back after the frame's Set and
	/// Remove requests and at the process's end, so a restarted lobby finds what it stored.
	/// </summary>
	internal static class Store
	{
		internal sealed class Item
		{
			public string value;
			public Encoding encoding;
		}

		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

		private static string FilePath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "buckets.json"); }
		}

		internal static readonly Dictionary<string, Dictionary<string, Item>> buckets = File.Exists(FilePath)
			? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, Item>>>(File.ReadAllText(FilePath), Options)
			: new Dictionary<string, Dictionary<string, Item>>();

		internal static bool changed;

		// Writes made after the last frame (the lobby's saves at OnApplicationQuit) reach the file when the process ends.
		static Store()
		{
			AppDomain.CurrentDomain.ProcessExit += (s, e) =>
			{
				if (changed)
				{
					Save();
				}
			};
		}

		internal static void Save()
		{
			string tmp = FilePath + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(buckets, Options));
			File.Move(tmp, FilePath, true);
			changed = false;
		}

		internal static Dictionary<string, Item> Get(string bucket)
		{
			Dictionary<string, Item> items;
			if (!buckets.TryGetValue(bucket, out items))
			{
				items = new Dictionary<string, Item>();
				buckets[bucket] = items;
			}
			return items;
		}

		internal static T Convert<T>(object value)
		{
			if (value == null || value is T)
			{
				return (T)value;
			}
			if (typeof(T) == typeof(string) && value is byte[])
			{
				return (T)(object)System.Text.Encoding.UTF8.GetString((byte[])value);
			}
			if (typeof(T) == typeof(byte[]) && value is string)
			{
				return (T)(object)System.Text.Encoding.UTF8.GetBytes((string)value);
			}
			throw new InvalidCastException("uGameDB: value of type " + value.GetType().Name + " is not a " + typeof(T).Name);
		}
	}

	public class Bucket
	{
		public readonly string name;

		public Bucket(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("bucket name is empty");
			}
			this.name = name;
		}

		public GetRequest Get(string key, OnResponseCallback<GetRequest> onSuccess, OnResponseCallback<GetRequest> onError)
		{
			return Get(key, Quorum.Default, onSuccess, onError);
		}

		/// <summary>Reads a key; a key that holds nothing is answered on onError with NotFound.</summary>
		public GetRequest Get(string key, uint r, OnResponseCallback<GetRequest> onSuccess, OnResponseCallback<GetRequest> onError)
		{
			GetRequest request = new GetRequest(this, key);
			uGameDBConnection.Enqueue(request, () =>
			{
				Store.Item item;
				if (key == null || !Store.Get(name).TryGetValue(key, out item))
				{
					request.SetError(RequestErrorCode.NotFound, "key '" + key + "' not found in bucket '" + name + "'");
					return false;
				}
				request.value = item.value;
				request.encoding = item.encoding;
				return true;
			}, onSuccess, onError);
			return request;
		}

		public SetRequest<T> Set<T>(string key, T value, Encoding encoding, OnResponseCallback<SetRequest<T>> onSuccess, OnResponseCallback<SetRequest<T>> onError)
		{
			return Set(key, value, encoding, null, WriteMode.Default, Quorum.Default, Quorum.Default, onSuccess, onError);
		}

		public SetRequest<T> Set<T>(string key, T value, Encoding encoding, IDictionary<string, string> metadata, WriteMode writeMode, uint w, uint dw,
			OnResponseCallback<SetRequest<T>> onSuccess, OnResponseCallback<SetRequest<T>> onError)
		{
			SetRequest<T> request = new SetRequest<T>(this, key, value, encoding);
			uGameDBConnection.Enqueue(request, () =>
			{
				if (string.IsNullOrEmpty(key))
				{
					request.SetError(RequestErrorCode.InvalidArguments, "empty key");
					return false;
				}
				Store.Get(name)[key] = new Store.Item { value = Store.Convert<string>(value), encoding = encoding };
				Store.changed = true;
				return true;
			}, onSuccess, onError);
			return request;
		}

		public GetKeysRequest GetKeys(OnResponseCallback<GetKeysRequest> onSuccess, OnResponseCallback<GetKeysRequest> onError)
		{
			GetKeysRequest request = new GetKeysRequest(this);
			uGameDBConnection.Enqueue(request, () =>
			{
				request.keys.AddRange(Store.Get(name).Keys);
				return true;
			}, onSuccess, onError);
			return request;
		}

		public RemoveRequest Remove(string key, OnResponseCallback<RemoveRequest> onSuccess, OnResponseCallback<RemoveRequest> onError)
		{
			return Remove(key, Quorum.Default, onSuccess, onError);
		}

		/// <summary>Deletes a key; deleting a key that holds nothing succeeds, as in Riak.</summary>
		public RemoveRequest Remove(string key, uint rw, OnResponseCallback<RemoveRequest> onSuccess, OnResponseCallback<RemoveRequest> onError)
		{
			RemoveRequest request = new RemoveRequest(this, key);
			uGameDBConnection.Enqueue(request, () =>
			{
				if (key == null)
				{
					request.SetError(RequestErrorCode.InvalidArguments, "null key");
					return false;
				}
				Store.Get(name).Remove(key);
				Store.changed = true;
				return true;
			}, onSuccess, onError);
			return request;
		}
	}
}
