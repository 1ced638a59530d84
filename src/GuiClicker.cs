/*
 * Raises OnClick when a pointer is released over this object. Start adds an EventTrigger with a
 * PointerDown entry whose listener does nothing and a PointerUp entry that fires the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

class GuiClicker : uLink.MonoBehaviour
{
    void Start()
    {
        var trigger = gameObject.AddComponent<EventTrigger>();
        // The delegates list is replaced with a fresh one, so only the two entries added below are
        // registered on this trigger.
        trigger.delegates = new List<EventTrigger.Entry>();

        var entry1 = new EventTrigger.Entry();
        entry1.eventID = EventTriggerType.PointerDown;
        EventTrigger.TriggerEvent callback1 = new EventTrigger.TriggerEvent();
        callback1.AddListener((eventData) => { });
        entry1.callback = callback1;
        trigger.delegates.Add(entry1);

        var entry2 = new EventTrigger.Entry();
        entry2.eventID = EventTriggerType.PointerUp;
        EventTrigger.TriggerEvent callback2 = new EventTrigger.TriggerEvent();
        callback2.AddListener((eventData) =>
        {
            // The event is read when the pointer is released, so handlers subscribed after Start
            // are still called.
            if (OnClick != null)
                OnClick(this, EventArgs.Empty);
        });
        entry2.callback = callback2;
        trigger.delegates.Add(entry2);
    }

    public event EventHandler OnClick;
}
