/*
 * Keeps inactive effect game objects for reuse, in one stack per name. Push deactivates an object,
 * turns off network state synchronization for effects that carry an EffectDataReceiver, optionally
 * reparents the object under a scene object named ObjectsPool, and stacks it. Pop takes the most
 * recently stacked object for the prototype's name, restores its synchronization and activates it,
 * or instantiates a new copy when none is stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class FxPool
{
    private Dictionary<string, Stack<GameObject>> dict = new Dictionary<string, Stack<GameObject>>();

    public FxPool() { }

    /// <summary>
    /// Shared by all pools. If the scene has no such object, the lookup repeats on every call.
    /// </summary>
    private static GameObject objPool = null;
    private static GameObject GetRoot() 
    {
        if (objPool == null)
        {
            objPool = GameObject.Find("ObjectsPool");
        }

        return objPool;
    }

    /// <summary>
    /// The name must match the prototype's name, since Pop looks stacks up by prototype.name. With
    /// saveParentHack set, the object keeps its current parent and position.
    /// </summary>
    public void Push(string name, GameObject fx, bool saveParentHack) // запихиваем во временное хранилище
    {
        if (fx != null)
        {           
            Stack<GameObject> pool = null;
            if (dict.TryGetValue(name, out pool) == false)
            {
                pool = new Stack<GameObject>();
                dict.Add(name, pool);
            }
            
            if (pool != null)
            {
                EffectDataReceiver data = fx.GetComponent<EffectDataReceiver>();
                if (data != null)
                {
                    uLink.NetworkView view = fx.GetComponent<uLink.NetworkView>();
                    if (view != null)
                    {
                        view.stateSynchronization = uLink.NetworkStateSynchronization.Off;
                    }
                }
                
                fx.SetActive(false);
                                
                if (!saveParentHack)
                {
                    GameObject root = GetRoot();
                    if (root != null)
                    {
                        fx.transform.parent = root.transform;
                        fx.transform.localPosition = Vector3.zero;
                    }
                }

                
                pool.Push(fx);
            }
        }
    }
    
    public GameObject Pop(GameObject prototype, // из врем хран достаем
                          ref bool existing,
                          FxDesc fxDesc)
    {
        if (prototype != null)
        {
            Stack<GameObject> pool = null;
            // A new instance is placed at the origin with identity rotation and is activated only
            // when fxDesc is given; otherwise it keeps the prototype's active state.
            if (dict.TryGetValue(prototype.name, out pool) == false || pool.Count == 0)
            {
                existing = false;
                GameObject go = (GameObject)GameObject.Instantiate(prototype, Vector3.zero, Quaternion.identity);

                if (go != null && fxDesc != null)
                {
                    go.SetActive(true);
                }

                return go;
            }

            // existing is true for a reused object and false for a fresh instance.
            existing = true;
            GameObject fx = pool.Pop();

            EffectDataReceiver data = fx.GetComponent<EffectDataReceiver>();
            if (data != null)
            {
                uLink.NetworkView view = fx.GetComponent<uLink.NetworkView>();
                if (view != null)
                {
                    // Restores the mode the receiver reports, undoing the Off set in Push.
                    view.stateSynchronization = data.GetStateSyncMode();
                }
            }

            fx.SetActive(true);
            return fx;
        }
        
        return null;
    }

    /// <summary>
    /// Only stored objects are destroyed; effects currently taken out of the pool are untouched,
    /// and the pool stays usable.
    /// </summary>
    public void Dispose()
    {
        foreach(Stack<GameObject> pool in dict.Values)
        {
            while(pool.Count > 0)
            {
                GameObject fx = pool.Pop();
                if (fx != null)
                {
                    GameObject.Destroy(fx);
                    fx = null;
                }
            }
        }
        
        dict.Clear();
    }
}
