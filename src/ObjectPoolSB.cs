/*
 * Recycles StringBuilder objects through one fixed-size FIFO ring buffer per managed thread, so a
 * builder handed back goes to the pool of the thread that returns it. GetObject takes a cleared
 * builder or makes a new one. Back clears a builder and stores it, dropping it when that thread's
 * buffer already holds 100. Static counters tally gets, returns, creations and drops.
 */
using System.Collections.Generic;
using UnityEngine;


class ObjectPoolSB
{
	public static int iCreated = 0;
	public static int iGot = 0;
	public static int iBack = 0;
	public static int iDrop = 0;

    static Dictionary<int , ObjectPoolSBRingBuffer> m_poolOfQueues = new Dictionary<int , ObjectPoolSBRingBuffer>() {};
    public static ObjectPoolSBRingBuffer RingBuffer()
    {
        int threadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
        ObjectPoolSBRingBuffer bq = null;
        // The lock covers only the dictionary lookup and insert; each ring buffer is then used by
        // its own thread.
        lock ( m_poolOfQueues )
        {
            if ( !m_poolOfQueues.ContainsKey( threadID ) )
            {
                bq = new ObjectPoolSBRingBuffer();
                m_poolOfQueues.Add( threadID, bq );
            }
            else
            {
                bq = m_poolOfQueues[ threadID ];
            }
        }
        return bq;
    }

    public static System.Text.StringBuilder GetObject()
    {
        ObjectPoolSBRingBuffer pool = RingBuffer();
		iGot++;
		return pool.Get( ref iCreated );
    }
	
	public static void Back( System.Text.StringBuilder obj )
	{
		if ( obj == null )
		{
			return;
		}
		obj.Length = 0;
        ObjectPoolSBRingBuffer pool = RingBuffer();
		iBack++;
		pool.Put ( obj, ref iDrop );
	}		
}

class ObjectPoolSBRingBuffer
{
    const int DEFAULT_SIZE = 100;
    private int iCount = 0;
    private int iStart = 0;
    private int iEnd = 0;
    private System.Text.StringBuilder[] RingBuffer = new System.Text.StringBuilder[DEFAULT_SIZE];
	private int iSize = DEFAULT_SIZE;

    public void Put(System.Text.StringBuilder elem, ref int iDrop)
    {
        if (iCount == iSize)
        {
			iDrop++;
            return ;
        }
        else
        {
            RingBuffer[iEnd] = elem;
            // Put writes at iEnd and Get reads at iStart, both wrapping at 100, so builders come
            // back out in the order they were returned.
            iEnd = (iEnd + 1) % iSize;
            iCount++;
        }
        return ;
    }

    public System.Text.StringBuilder Get(ref int iCreated)
    {
        if (iCount == 0)
        {
			iCreated++;
			return new System.Text.StringBuilder() { Length = 0 };
        }
        else
        {
			System.Text.StringBuilder ret = RingBuffer[iStart];
			ret.Length = 0;
            iStart = (iStart + 1) % iSize;
            iCount--;
            return ret;
        }
    }
}
