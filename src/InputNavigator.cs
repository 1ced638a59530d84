using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputNavigator : MonoBehaviour
{
    private EventSystem system = null;

    // Use this for initialization
    void Start()
    {
        system = EventSystem.current;
    }

    /// <summary>
    /// Shared by every instance so that one Tab press moves focus only one step, even after the
    /// next field is selected in the same frame.
    /// </summary>
    static bool  processed  = false;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab) && system.currentSelectedGameObject == gameObject && processed == false)
        {
            processed = true;
            // Tab moves to the Selectable below in the navigation set up; the current object must
            // have a Selectable.
            Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            if (next != null)
            {
                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
        }
    }

    private void LateUpdate()
    {
        // Reset after all Updates so the next frame can handle Tab again.
        processed = false;
    }
}
