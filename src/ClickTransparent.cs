/*
 * Forwards a click on this object's Button to another control higher in the hierarchy. OnEnable
 * hooks Click onto the button. Click then walks up from the parent and fires the first enabled
 * Button, or switches on the first enabled Toggle, that does not itself carry this component.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class ClickTransparent : MonoBehaviour
{    
    Button button;

    private void OnEnable()
    {
        if (button == null)
            button = gameObject.GetComponent<Button>();

        if (button != null)
            button.onClick.AddListener(Click);
    }
    private void OnDisable()
    {
        // Removes every listener on the button, not only Click, so listeners added elsewhere are
        // dropped as well while this component is disabled.
        if (button != null)
            button.onClick.RemoveAllListeners();
    }

    private void Click()
    {
        Transform root = transform.parent;
        while(root != null) {
            // Inactive children are included, so each level searches the whole subtree, siblings
            // of this object too. Buttons are tried before Toggles at every level.
            Button[] buttons = root.gameObject.GetComponentsInChildren<Button>(true);
            foreach (var b in buttons)
            {
                if (b.GetComponent<ClickTransparent>() == null && b.enabled == true)
                {
                    b.onClick.Invoke();
                    return;
                }
            }

            Toggle[] toggles = root.gameObject.GetComponentsInChildren<Toggle>(true);
            foreach (var b in toggles)
            {
                if (b.GetComponent<ClickTransparent>() == null && b.enabled == true)
                {
                    b.isOn = true;
                    return;
                }
            }
            root = root.parent;
        }
    }
}
