/*
 * Localizes and styles a UI Text. Start adds a shadow to text in the font named Impact and an
 * outline to text in Franklin, unless Unstylable is set or such an effect is already present.
 * ApplyLocalization either replaces the whole text with message template EvalId, or swaps each
 * !_key_! marker in the stored original text for its translation. In both cases the result is kept
 * in TemplateText.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

class TextControl : MonoBehaviour
{
    Text Label;
    Shadow Shadow;
    Outline Outline;
    LetterSpacing LetterSpacing;

    public bool Unlocalizable = false;

    public bool Unstylable = false;

    public bool EvalLocalize = false;

    public string OriginalText = string.Empty;

    public string TemplateText = string.Empty;

    public int EvalId = -1;

    public float Spacing
    {
        get
        {
            if (LetterSpacing != null)
                return LetterSpacing.spacing;
            else
                return 0;
        }
    }

	public void Start()
    {
        Label = gameObject.GetComponent<Text>();
        if (Label != null)
        {
            //проверка тени
            if (Label.font.name == "Impact" && Shadow == null)
            {
                // Outline derives from Shadow in Unity UI, so an existing Outline also counts as a
                // shadow here and no Shadow is added.
                if(!Unstylable)
                    if(gameObject.GetComponent<Shadow>() == null)
                    { 
                        //shadow
                        Shadow = gameObject.AddComponent<Shadow>();
                        if (Shadow != null)
                        {
                            Shadow.effectDistance = new Vector2(6, -6);
                        }
                    }
            }

            //проверка обводки
            if (Label.font.name == "Franklin" && Outline == null)
            {
                if(!Unstylable)
                    if(gameObject.GetComponent<Outline>() == null)
                    { 
                        //outline
                        Outline = gameObject.AddComponent<Outline>();
                        if (Outline != null)
                        {
                            Outline.effectDistance = new Vector2(2, -2);
                        }
                    }
            }
        }
    }

    public void ApplyLocalization(LocalizationManager lm)
    {
        if (Label == null)
        {
            Label = gameObject.GetComponent<Text>();
            if (Label == null)
            {
                return;
            }
        }


        if (lm == null)
            return;

        if (Unlocalizable)
            return;


        // While OriginalText is empty the current label text is captured; after that each call
        // restores it first, so repeated calls translate the markers again instead of working on
        // already replaced text.
        if (EvalId == -1)
        {
            if (string.IsNullOrEmpty(OriginalText))
            {
                OriginalText = Label.text;
            }
            else
            {
                Label.text = OriginalText;
            }

            string[] keys = ExtractFromString(Label.text, "!_", "_!");
            // Numeric keys go to the message template storage, others to Translate: for "Score
            // !_42_! of !_total_!", key "42" uses getMessage and "total" uses Translate. Replace
            // swaps every occurrence of the marker.
            for (int i = 0; i < keys.Length; i++)
            {
                int num = -1;
                if (int.TryParse(keys[i], out num))
                {
                    Label.text = Label.text.Replace("!_" + keys[i] + "_!", lm.MessageTemplatesStorage.getMessage(keys[i]));
                }
                else
                {
                    Label.text = Label.text.Replace("!_" + keys[i] + "_!", lm.Translate(keys[i]));
                }
            }
        }
        else
        {
            Label.text = lm.MessageTemplatesStorage.getMessage(EvalId.ToString());
        }

        TemplateText = Label.text;
    }

    /// <summary>
    /// Returns the text between each start and end marker in order, using the first start and first
    /// end found and then continuing after that end; "a !_x_! b !_y_!" yields x and y.
    /// </summary>
    private string[] ExtractFromString(string text, string start, string end)
    {
        List<string> result = new List<string>();
        int ind = 0;
        int e = 0;
        bool exit = false;
        while (!exit)
        {
            ind = text.IndexOf(start);
            e = text.IndexOf(end);
            if (ind != -1 && e != -1)
            {
                result.Add(text.Substring(ind + start.Length, e - ind - start.Length));
                text = text.Substring(e + end.Length);
            }
            else
            {
                exit = true;
            }
        }
        return result.ToArray();
    }
}
