/*
 * Plays a short settle animation on a panel inside a ScrollRect. When the panel is taller than its
 * scroll view, StartLittleScroll shifts it up by one child's height, capped at the overflow.
 * Update then eases it back to zero over one second. The static StartLittleScroll triggers this on
 * every LittleScrollPanel under a root, inactive ones included.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class LittleScrollPanel : MonoBehaviour
{
    // constants
    const float standardScrollTime = 1.0f;

    // local
    float startTime;
    float childsHeight;
    float panelHeight;
    float scrollHeight;
    float singleChildSize;
    float currentOffset;
    float startOffset;

    // static methods
    public static void StartLittleScroll(GameObject root)
    {
        if (root == null)
            return;
        LittleScrollPanel[] scrolls = root.GetComponentsInChildren<LittleScrollPanel>(true);
        for (int iScroll = 0; iScroll < scrolls.Length; iScroll++)
        {
            scrolls[iScroll].StartLittleScroll();
        }
    }

    // methods
    public void StartLittleScroll()
    {
        // reset local variables
        startTime = 0.0f;
        panelHeight = 0.0f;
        scrollHeight = 0.0f;
        singleChildSize = 0.0f;
        childsHeight = 0f;

        // seek panelHeight
        RectTransform panel = transform as RectTransform;
        if (panel != null)
        {
            panelHeight = panel.rect.height;
        }

        // seek scrollHeight
        RectTransform scroll = null;
        ScrollRect scrollRect = transform.GetComponentInParent<ScrollRect>();
        if (scrollRect != null)
        {
            scroll = scrollRect.transform as RectTransform;            
        }
        if (scroll != null)
        {
            scrollHeight = scroll.rect.height;
        }

        // seek singleChildSize
        for (int iChild = 0; iChild < gameObject.transform.childCount; iChild++)
        {
            GameObject child = gameObject.transform.GetChild(iChild).gameObject;
            RectTransform childRect = child.transform as RectTransform;
            if (childRect != null)
            {
                // singleChildSize ends up as the height of the last child that has a
                // RectTransform, not an average of the children.
                singleChildSize = childRect.rect.height;
                childsHeight += singleChildSize;
            }
        }

        // start little scroll
        currentOffset = 0.0f;
        if (panelHeight > scrollHeight)
        {
            float maxOffset = panelHeight - scrollHeight;
            // Example: panel 500, scroll view 300 and last child 120 give an overflow of 200 and a
            // start offset of min(200, 120) = 120.
            currentOffset = System.Math.Min(maxOffset, singleChildSize);
            startTime = Time.time;
        }
        // When the panel fits, both the offset and startTime stay 0, so the panel snaps to x 0, y
        // 0 and Update does nothing.
        gameObject.transform.localPosition = new Vector3(0.0f, currentOffset, 0.0f);
        startOffset = currentOffset;
    }

    // Update is called once per frame
    void Update()
    {
        // A startTime of 0 means idle; it is cleared again once a full second has passed.
        if (startTime != 0.0f)
        {
            // Progress is clamped to 1, so the last frame still lands exactly on offset 0.
            float progress = System.Math.Min(Time.time - startTime, standardScrollTime) / standardScrollTime;
            if (Time.time > startTime + standardScrollTime)
            {
                startTime = 0.0f;
            }
            // Linear ease: half a second in, progress is 0.5 and an offset of 120 becomes 120 *
            // 0.5 = 60.
            currentOffset = startOffset * (1.0f - progress);
            gameObject.transform.localPosition = new Vector3(0.0f, currentOffset, 0.0f);
        }
    }
}
