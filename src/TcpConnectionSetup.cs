/*
 * Chooses which of several endpoints a TcpConnection connects to. StartConnect marks every
 * endpoint ready, or on a web player first runs the socket-policy prefetch for each endpoint on
 * the thread pool. Update, polled by TcpConnectionManager, starts the connection on the first
 * ready endpoint and then adds more ready endpoints while few enough sockets are waiting.
 * successConnection and errorConnection are the connection's callbacks: the first reports success
 * and saves the port, the second falls back to the remaining endpoints and reports failure only
 * when none are left.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;



class TcpConnectionSetup
{
	
	/// <summary>
	/// Upper limit on sockets the connection may have waiting at once.
	/// </summary>
	const int MaxTogetherConnections = 3;
	private enum ConnectionState {NotStarted, WaitForPrefetch, Success, Failure};
	private enum PrefetchResult
	{
		Wait,
		Success,
		Failure,
		AttemptConnect
	}
	ConnectionState state ;
	/// <summary>
	/// One entry per endpoint at the same index as endPoints; pool threads write it under
	/// lock(this) and Update reads it.
	/// </summary>
	private List<PrefetchResult> prefetchResultList = new List<PrefetchResult> ();
	IPEndPoint [] endPoints;
	ConnectionDelegate err_func;
	ConnectionDelegate succ_func;
    PrefetchSocketPolicyDelegate PrefetchSocketPolicy;
	bool isWebPlayer;
	TcpConnection connection;
	/// <summary>
	/// Number of prefetch work items that have not finished yet; changed under lock(this).
	/// </summary>
	int threadsCounter;
    private bool delayStartConnect;
    private bool connectIsInit;
    private SavePriorityPortDelegate SavePriorityPortFunc;
    private bool pingSa = true;
	

	public TcpConnectionSetup()
	{
	}
	
	public void SetData(ConnectionDelegate succ_func, ConnectionDelegate err_func, IPEndPoint [] endPoints, PrefetchSocketPolicyDelegate PrefetchSocketPolicy, int priorityPort, bool isWebPlayer, TcpConnection connection, SavePriorityPortDelegate SavePriorityPortFunc, bool pingSa)
	{
		this.err_func = err_func;
		this.succ_func = succ_func;
		this.PrefetchSocketPolicy = PrefetchSocketPolicy;
		this.endPoints = endPoints;
		this.isWebPlayer = isWebPlayer;
		this.connection = connection;
        this.connectIsInit = false;

        this.state = ConnectionState.NotStarted;

        this.SavePriorityPortFunc = SavePriorityPortFunc;
        this.pingSa = pingSa;

        // Swaps the first endpoint whose port matches priorityPort into index 0 so it is tried
        // first, and -1 skips this. For ports [80, 443, 8080] with priority 8080 the array becomes
        // [8080, 443, 80]. The caller's array is reordered in place.
        if (priorityPort != -1)
        {
            for (int i = 0; i < endPoints.Length; i++)
            {
                if (endPoints[i].Port == priorityPort)
                {
                    IPEndPoint temp = endPoints[0];
                    endPoints[0] = endPoints[i];
                    endPoints[i] = temp;
                    break;
                }
            }
        }
	}
	
	
	public void Update()
	{
		// A connect requested while earlier prefetch threads are still running is held until they
		// all finish, so none of them writes into a result list that has been cleared and
		// refilled.
		if(delayStartConnect && threadsCounter == 0)
		{
			delayStartConnect = false;
			StartConnect();
		}
		
		if(state == ConnectionState.WaitForPrefetch)
		{
            int socketsCount;
            // While the first endpoint, which may carry the priority port, is still being
            // prefetched, only MaxTogetherConnections - 1 = 2 waiting sockets are allowed instead
            // of 3.
            if (prefetchResultList[0] == PrefetchResult.Wait)
            {
                socketsCount = MaxTogetherConnections - 1;
            }
            else
            {
                socketsCount = MaxTogetherConnections;
            }

            for (int i = 0; i < prefetchResultList.Count; i++)
			{
                // The first ready endpoint starts the connection; every endpoint handed over is
                // marked AttemptConnect so later Updates skip it.
                if (prefetchResultList[i] == PrefetchResult.Success && !connectIsInit)
                {
                    connection.InitConnect(successConnection, errorConnection, endPoints[i], pingSa);
                    prefetchResultList[i] = PrefetchResult.AttemptConnect;
                    connectIsInit = true;
                }
                else
                if (prefetchResultList[i] == PrefetchResult.Success && connectIsInit && connection.waitSocketsCount() < socketsCount)
				{
					connection.AddHostToConnect(endPoints[i]);
                    prefetchResultList[i] = PrefetchResult.AttemptConnect;
				}
			}


			// No endpoint is ready or pending and no attempt is running, so every prefetch failed
			// and failure is reported.
			if (!prefetchResultList.Contains(PrefetchResult.Success) && !prefetchResultList.Contains(PrefetchResult.Wait) && !connectIsInit)
			{
				errorConnection();
			}
        }

	}
	
	

    public void successConnection()
    {
        state = ConnectionState.Success;
        connectIsInit = false;

        if (SavePriorityPortFunc != null)
        {
            if (connection != null)
            {
                SavePriorityPortFunc(connection.port);
            }
        }

        if (succ_func != null)
        {
            succ_func();
        }
    }

    public void errorConnection()
    {
        // If any endpoint is still Wait or Success, another attempt is possible: only
        // connectIsInit is reset, so the next Update calls InitConnect on the next ready endpoint.
        bool allItemsFail = true;
        for (int i = 0; i < prefetchResultList.Count; i++)
        {
            if (prefetchResultList[i] == PrefetchResult.Wait || prefetchResultList[i] == PrefetchResult.Success)
            {
                allItemsFail = false;
                break;
            }
        }

        if (allItemsFail == true)
        {
            state = ConnectionState.Failure;
            connectIsInit = false;

            err_func();
        }
        else
        {
            connectIsInit = false;
        }
	}
	
	public void Close()
	{
		// Going back to NotStarted stops Update from starting attempts; prefetch items already
		// queued still finish and decrement threadsCounter.
		state = ConnectionState.NotStarted;
        connectIsInit = false;
    }

	public void StartConnect()
	{
		if(threadsCounter != 0)
		{
			delayStartConnect = true;
			return;
		}
		state = ConnectionState.WaitForPrefetch;
		prefetchResultList.Clear();
		
		// Off the web player no prefetch is needed, and every endpoint is marked ready at once.
		if (isWebPlayer)
        {
            for (int i = 0; i < endPoints.Length; i++)
            {
                prefetchResultList.Add(PrefetchResult.Wait);
            }

            for (int i = 0; i < endPoints.Length; i++)
            {
                lock(this)
                {
                    // The counter is raised before queuing, so Update cannot see zero while an
                    // item is pending.
                    threadsCounter ++;
                }
                ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProcSecurityFetch), i);
            }
        }
        else
        {
            for (int i = 0; i < endPoints.Length; i++)
            {
                prefetchResultList.Add(PrefetchResult.Success);
            }
        }
	}
	
	/// <summary>
	/// Runs on a pool thread, with stateInfo holding the boxed endpoint index; the prefetch call
	/// runs outside the lock, so one slow endpoint does not hold up the others.
	/// </summary>
	public void ThreadProcSecurityFetch(System.Object stateInfo) 
	{
		IPEndPoint endPointForFetch = endPoints [(int)stateInfo];

		bool result = PrefetchSocketPolicy (endPointForFetch.Address.ToString (), endPointForFetch.Port);
		
		lock(this)
		{
			if (result)
			{
				prefetchResultList[(int)stateInfo] = PrefetchResult.Success;
			}
			else
			{
				prefetchResultList[(int)stateInfo] = PrefetchResult.Failure;
			}
			threadsCounter --;
		}
	}
}
