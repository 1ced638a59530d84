/*
 * Tracks whether the player's own row in a rating list lies inside the visible part of a vertical
 * ScrollRect, and when it does not, shows the top or bottom marker object in its place. Start and
 * each Update lazily cache the ScrollRect, the first child panel and its GridLayoutGroup. Update
 * does nothing until all of these and both markers exist. The row comes from Place, which
 * assigning PlayerFrame or GuildPlayerFrame overwrites. Animate only raises a flag, which the next
 * full Update turns into a flash on the marker that is showing, or else into the frame's own
 * animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class RatingScrollController : MonoBehaviour
{
    ScrollRect Scroll;
    Transform Panel;
    GridLayoutGroup Grid;

    /// <summary>
    /// Viewport height, taken from the sizeDelta.y of the ScrollRect's own RectTransform.
    /// </summary>
    private float ClipSize;
    /// <summary>
    /// Set by Animate and cleared only once Update has flashed a marker or animated a frame, so a
    /// request survives frames in which none of them is available.
    /// </summary>
    private bool animateSelfRating;

    RatingFrame playerFrame;
    GuildRatingFrame guildPlayerFrame;

    /// <summary>
    /// Player's place in the rating; Update clamps it to 101 before turning it into a row index.
    /// </summary>
    int _id = 1;

    public GameObject top;
    public GameObject bottom;

    public RatingFrame PlayerFrame
    {
        get { return playerFrame; }
        // Setting a non-null frame also overwrites Place with that frame's place. When both frame
        // properties are set, the later assignment decides Place.
        set
        { 
            playerFrame = value;
            if (playerFrame != null)
                _id = playerFrame.Place;
        }
    }

    public GuildRatingFrame GuildPlayerFrame
    {
        get { return guildPlayerFrame; }
        set
        {
            guildPlayerFrame = value;
            if (guildPlayerFrame != null)
                _id = guildPlayerFrame.Data.Place;
        }
    }

    public int Place
    {
        get { return _id; }
        set { _id = value; }
    }

    void Start()
    {
        Scroll = gameObject.GetComponent<ScrollRect>();
        if (Scroll != null)
            ClipSize = Scroll.GetComponent<RectTransform>().sizeDelta.y;

        if (transform.childCount > 0)
            Panel = transform.GetChild(0);

        if (Panel != null)
            Grid = Panel.GetComponent<GridLayoutGroup>();
    }

    public void ResetPosition()
    {
        if (Scroll != null)
            Scroll.verticalNormalizedPosition = 1;
    }

    public void Animate()
    {
        animateSelfRating = true;
    }

	void Update ()
    {
        if (Scroll == null)
        {
            Scroll = gameObject.GetComponent<ScrollRect>();
            if (Scroll == null)
                return;

            ClipSize = Scroll.GetComponent<RectTransform>().sizeDelta.y;
        }

        if (Panel == null)
        {
            if (transform.childCount > 0)
                Panel = transform.GetChild(0);

            if (Panel == null)
                return;
        }

        if (Grid == null)
        {
            Grid = Panel.GetComponent<GridLayoutGroup>();
            if (Grid == null)
                return;
        
        }

        if (top == null || bottom == null)
            return;

        //закончили кеширование, теперь начинаем
        int max = Panel.childCount;
        // Row index counted from the start of the panel: with 20 children and Place 5 this is 15.
        int place = max - Math.Min(101, _id);

        float sizeAll = Grid.padding.top + Grid.padding.bottom;
        sizeAll += Grid.cellSize.y * max + Grid.spacing.y * (max - 1);

        // Normalized scroll change per unit of content height. It is negative when the content is
        // shorter than the viewport, and the check below then treats the row as visible.
        double posSize = 1.0 / ((double)sizeAll - (double)ClipSize);

        // Worked example with no padding or spacing, 20 rows of height 100, viewport 500 and place
        // 15: sizeAll 2000, posSize 1/1500, currentMin 1500, currentMax 400, TopBorder 1100/1500 ≈
        // 0.73 and BottomBorder 1 − 0/1500 = 1.
        float currentMin = Grid.padding.top + place * Grid.cellSize.y + ((place - 1) * Grid.spacing.y);
        float currentMax = sizeAll - currentMin - Grid.cellSize.y - Grid.padding.bottom;
        double TopBorder = ((double)currentMin - ClipSize + Grid.cellSize.y + Grid.padding.top * 2.0) * posSize;
        double BottomBorder = 1 - ((double)currentMax - ClipSize + Grid.cellSize.y + Grid.padding.bottom) * posSize;

        // Between the two borders the real row is on screen, so both markers are hidden and the
        // frames are shown. Below TopBorder only the top marker shows, above BottomBorder only the
        // bottom one, and the frames are hidden.
        if ((Scroll.verticalNormalizedPosition >= TopBorder && Scroll.verticalNormalizedPosition <= BottomBorder) || posSize < 0)
        {
            if (top.activeSelf)
                top.SetActive(false);

            if (bottom.activeSelf)
                bottom.SetActive(false);

            if (PlayerFrame != null)
                PlayerFrame.Visible = true;

            if (GuildPlayerFrame != null)
                GuildPlayerFrame.Visible = true;
        }
        else if (Scroll.verticalNormalizedPosition < TopBorder)
        {
            if (!top.activeSelf)
                top.SetActive(true);

            if (bottom.activeSelf)
                bottom.SetActive(false);

            if (PlayerFrame != null)
                PlayerFrame.Visible = false;

            if (GuildPlayerFrame != null)
                GuildPlayerFrame.Visible = false;
        }
        else if (Scroll.verticalNormalizedPosition > BottomBorder)
        {
            if (top.activeSelf)
                top.SetActive(false);

            if (!bottom.activeSelf)
                bottom.SetActive(true);

            if (PlayerFrame != null)
                PlayerFrame.Visible = false;

            if (GuildPlayerFrame != null)
                GuildPlayerFrame.Visible = false;
        }

        // The bottom marker is checked first, then the top one; the frame animations run only if
        // neither marker was active.
        if (animateSelfRating)
        {
            if (bottom.activeSelf)
            {
                Animator animator = bottom.GetComponent<Animator>();
                if (animator != null)
                    animator.SetTrigger("flash");
                animateSelfRating = false;
            }

            if (top.activeSelf)
            {
                Animator animator = top.GetComponent<Animator>();
                if (animator != null)
                    animator.SetTrigger("flash");
                animateSelfRating = false;
            }

            if (animateSelfRating && PlayerFrame != null)
            {
                PlayerFrame.Animate();
                animateSelfRating = false;
            }

            if (animateSelfRating && GuildPlayerFrame != null)
            {
                GuildPlayerFrame.Animate();
                animateSelfRating = false;
            }
        }
	}
}
