/*
 * Base for sub-frames that are built from a prefab at runtime and placed under a given transform.
 * The GuiElement base is constructed with a null root. SetItemFrame then fetches the prefab
 * instance from the form manager, adds GuiControls to the tree, resets the transform, lets
 * subclasses wire their controls and localizes the texts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

abstract class GuiFrame : GuiElement
{
  public abstract GuiSceneType Scene { get; }

  public abstract string PrefabName { get; }

  protected GuiControl RootControl { get; private set; }

  protected FormManager formManager;
  protected LocalizationManager localizationManager;

  public GuiFrame(FormManager formManager) : base(null)
  {
    this.formManager = formManager;
  }

  public GameObject SetItemFrame(Transform parent)
  {
    Root = formManager.GetFrame(Scene, PrefabName);
    if (Root != null)
    {
      RootControl = AttachToTree(Root);

      // The false argument keeps local values; scale and position are then reset so the frame sits
      // at the parent's origin at unit scale.
      Root.transform.SetParent(parent, false);
      Root.transform.localScale = Vector3.one;
      Root.transform.localPosition = Vector3.zero;

      // Runs after RootControl is set, so subclasses can use it.
      InitFormControls();

      if (localizationManager != null)
      {
        var texts = Root.GetComponentsInChildren<Text>(true);
        for (int i = 0; i < texts.Length; i++)
        {
          var textControl = texts[i].gameObject.AddComponent<TextControl>();
          textControl.ApplyLocalization(localizationManager);
        }
      }
      return Root;
    }
    return null;
  }

  protected virtual void InitFormControls()
  { }

  public virtual void Dispose()
  {
    // Unlike GuiForm.Dispose, this destroys the root object itself.
    UnityEngine.Object.Destroy(Root);
    RootControl = null;
    Root = null;
  }

  protected GuiControl AttachToTree(GameObject obj)
  {
    if (obj == null)
      return null;

    var branches = obj.GetComponentsInChildren<Transform>(true);
    for (int i = 0; i < branches.Length; i++)
    {
      var gobj = branches[i].gameObject;
      if (gobj != null && gobj.GetComponent<GuiControl>() == null)
        gobj.AddComponent<GuiControl>();
    }

    return obj.GetComponent<GuiControl>();
  }

  public virtual void Enable()
  {
    if (Root != null)
    {
      Root.SetActive(true);
    }
  }

  public virtual void Disable()
  {
    if (Root != null)
    {
      Root.SetActive(false);
    }
  }
}
