/*
 * Manages a small value panel: a number in a Text with a gem or gold icon beside it. SetValue
 * writes the number with a color, and SetBonus inserts a formatted bonus into the text's template.
 * IsGold switches which icon the TextImageAligner lines up with the text. The IsGold setter
 * depends on what was set before it, using _value and _bonus to choose between recoloring and
 * blanking the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class ValuePanelInfo
{
    private GuiControl root;
    private TextImageAligner tia;
    private Text text;
    private Image gem;
    private Image gold;

    /// <summary>
    /// -1 means SetValue has not been called, and IsGold checks it to decide whether there is a
    /// number to recolor.
    /// </summary>
    private int _value = -1;
    private int _bonus;

    private bool isGold = false;

    public ValuePanelInfo(GuiControl val)
    {
        if (val == null) return;
        root = val;
        tia = root.GetComponent<TextImageAligner>();
        GuiControl item = null;
        item = root.Find("Text");
        if (item != null)
            text = item.GetComponent<Text>();

        item = root.Find("Gem");
        if (item != null)
            gem = item.GetComponent<Image>();

        item = root.Find("Gold");
        if (item != null)
            gold = item.GetComponent<Image>();
    }

    /// <summary>
    /// Read from the TextControl on the text object on every access. It is empty when either is
    /// missing, which makes SetBonus do nothing.
    /// </summary>
    string bonusTemp
    {
        get
        {
            if (text != null)
            {
                TextControl tc = text.GetComponent<TextControl>();
                if (tc != null)
                {
                    return tc.TemplateText;
                }
            }

            return string.Empty;
        }
    }

    public void SetValue(int val, bool isDiamond, bool isGold)
    {
        _value = val;

        // Diamond takes priority when both flags are true. The isGold argument only picks the
        // color and does not change the IsGold property or the icon.
        if (isDiamond)
        {
            text.color = new Color(0.207f, 0.976f, 0.705f, 1f);
        }
        else if (isGold)
        {
            text.color = new Color(1f, 0.678f, 0f, 1f);
        }
        else
        {
            text.color = Color.white;
        }

        text.text = _value.ToString();
    }

    /// <summary>
    /// For example, bns 5, isDiamond true and size 20 give
    /// &lt;size=20&gt;&lt;color=#35f9b4ff&gt;+5&lt;/color&gt;&lt;/size&gt;, which replaces {0} in
    /// the template. With neither flag the plain 5 is inserted with no plus sign, and size is not
    /// used.
    /// </summary>
    public void SetBonus(int bns, bool isDiamond, bool isGold, int size)
    {
        _bonus = bns;

        if (text != null && !string.IsNullOrEmpty(bonusTemp))
        {
            string bonusText = bns.ToString();
            string bns_temp = bonusTemp.Replace("+", string.Empty);

            if (isDiamond)
            {
                bonusText = string.Format("<size={0}><color=#35f9b4ff>{1}</color></size>", size, "+" + bns);
            }
            else if (isGold)
            {
                bonusText = string.Format("<size={0}><color=#ffad00ff>{1}</color></size>", size, "+" + bns);
            }
            text.text = string.Format(bns_temp, bonusText);
        }
    }

    public bool IsGold
    {
        get
        {
            return isGold;
        }

        set
        {
            isGold = value;
            if (isGold)
            {
                if (tia != null)
                {
                    tia.image = gold;
                    gem.gameObject.SetActive(false);
                    gold.gameObject.SetActive(true);
                }

                // 255, 173 and 0 over 255 give about 1, 0.678 and 0, the same gold SetValue uses.
                // With no value and no bonus the panel is blanked and both icons are hidden
                // instead.
                if (_value != -1)
                {
                    text.color = new Color(255f, 173f, 0f, 255f) / 255f;
                }
                else if (_bonus == 0)
                {
                    text.text = string.Empty;
                    gem.gameObject.SetActive(false);
                    gold.gameObject.SetActive(false);
                }
            }
            else
            {
                if (tia != null)
                {
                    tia.image = gem;
                    gem.gameObject.SetActive(true);
                    gold.gameObject.SetActive(false);
                }

                if (_value != -1)
                {
                    text.color = new Color(53f, 249f, 180f, 255f) / 255f;
                }
                else if (_bonus == 0)
                {
                    text.text = string.Empty;
                    gem.gameObject.SetActive(false);
                    gold.gameObject.SetActive(false);
                }
            }
        }
    }

    public void Enable()
    {
        if (root != null)
            root.gameObject.SetActive(true);
    }

    public void Disable()
    {
        if (root != null)
            root.gameObject.SetActive(false);
    }
}
