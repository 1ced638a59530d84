// Stand-in for the uGameDB Riak client (uGameDB): the connection component; a request is run when it is made, answered in a next Update, which then writes the buckets' file.
using System;
using System.Collections.Generic;

namespace uGameDB
{
	/// <summary>
	/// The Riak nodes are recorded but not contacted: the buckets live in this process's memory and
	/// its file (Store).
	/// Requests are run when made and answered on the main thread from Update of an enabled connection; a request
	/// made while no connection component is alive is answered at once on onError (NotConnected).
	/// </summary>
	public class uGameDBConnection : UnityEngine.MonoBehaviour
	{
		[Serializable]
		public class RiakNode
		{
			public string HostName;
			public int RiakPbcPort;
			public int SocketPoolSize;
			public string UniqueId;
		}

		public RiakNode[] RiakNodes = new RiakNode[0];

		private static readonly List<uGameDBConnection> _alive = new List<uGameDBConnection>();
		private static readonly Queue<Action> _pending = new Queue<Action>();

		public static bool isConnected
		{
			get { return _alive.Count > 0; }
		}

		internal static void Enqueue<T>(T request, Func<bool> run, OnResponseCallback<T> onSuccess, OnResponseCallback<T> onError) where T : Request
		{
			if (_alive.Count == 0)
			{
				request.SetError(RequestErrorCode.NotConnected, "no uGameDBConnection");
				request.isDone = true;
				if (onError != null)
				{
					onError(request);
				}
				return;
			}
			bool ok = run();
			_pending.Enqueue(() =>
			{
				request.isDone = true;
				OnResponseCallback<T> callback = ok ? onSuccess : onError;
				if (callback != null)
				{
					callback(request);
				}
			});
		}

		protected virtual void Awake()
		{
			_alive.Add(this);
		}

		protected virtual void OnDestroy()
		{
			_alive.Remove(this);
		}

		protected virtual void Update()
		{
			if (_alive.Count == 0 || _alive[0] != this)
			{
				return;
			}
			int count = _pending.Count;
			for (int i = 0; i < count; i++)
			{
				_pending.Dequeue()();
			}
			if (Store.changed)
			{
				Store.Save();
			}
		}
	}
}
