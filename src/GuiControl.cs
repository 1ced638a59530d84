/*
 * Gives GUI objects a cached Transform, a name lookup for descendant controls, and C# events for
 * Unity callbacks. Find walks the hierarchy depth-first from this control and returns the first
 * GuiControl whose object has the requested name. OnPress, Update, LateUpdate, OnRenderObject and
 * OnApplicationFocus each forward to an event, so frames can react to them by subscribing. Each
 * forwarder checks its event for null first, so a callback with no subscribers does nothing.
 */
using System;

using UnityEngine;

class GuiControl : MonoBehaviour
{
  #region Transform

    private Transform theTransform = null;
    public Transform Transform
    {
        get
        {
            // The component's transform is looked up on first access and reused afterwards.
            if (theTransform == null)
                theTransform = transform;
        
            return theTransform;
        }
    }

  #endregion

    void Start()
    {

    }

    #region FindChild

    /// <summary>
    /// Depth-first search that returns t itself when its own name matches. It tests each direct
    /// child's name before descending into that child, and returns the first match in child order,
    /// or null when nothing matches.
    /// </summary>
    private Transform GetChildWithName(Transform t, string name)
    {
        if (t.name == name)
        {
            return t;
        }
        else
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                else
                {
                    Transform tr = GetChildWithName(child, name);
                    if (tr != null)
                    {
                        return tr;
                    }
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Returns null both when no object has the name and when the matching object carries no
    /// GuiControl; the search includes this control's own object.
    /// </summary>
    public GuiControl Find(string name)
    {
        Transform childByNameTraverse = GetChildWithName(Transform, name);
        if (childByNameTraverse != null)
        {
            return childByNameTraverse.gameObject.GetComponent<GuiControl>();
        }

        return null;
    }

  #endregion

  #region Events

    public event EventHandler OnDown;
    public event EventHandler OnUp;
    /// <summary>
    /// A true argument raises OnDown and a false one raises OnUp, each with this control as sender.
    /// </summary>
    void OnPress(bool press)
    {
        if (press)
        { 
            if (OnDown != null)
               OnDown(this, EventArgs.Empty);
            
        }
        else
        {
            if (OnUp != null)
               OnUp(this, EventArgs.Empty);
        }
    }

    public event EventHandler OnUpdate;
    void Update()
    {
        if (OnUpdate != null)
            OnUpdate(this, EventArgs.Empty);
    }

    public event EventHandler OnLateUpdate;
    private void LateUpdate()
    {
        if (OnLateUpdate != null)
            OnLateUpdate(this, EventArgs.Empty);
    }

    public event EventHandler OnRender;
    private void OnRenderObject()
    {
        if (OnRender != null)
            OnRender(this, EventArgs.Empty);
    }

    public delegate void AppFocusHandler(bool isFocused);
    public event AppFocusHandler OnAppFocus;
    /// <summary>
    /// Passes Unity's focus flag straight through, true when the application gains focus.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        if (OnAppFocus != null)
            OnAppFocus(focusStatus);
    }

    #endregion
}
