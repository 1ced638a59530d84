/*
 * A MonoBehaviour that drives the loading overlay. Start finds its parts by scene object name, and
 * public setters then toggle visibility, alpha, percent text, messages and a connection icon. Each
 * setter null-checks its parts, so a missing part is skipped, and calls made before Start change
 * nothing. The show and hide events fire only when the loading image actually changes state.
 * CheckFonts reports glyph metrics of the percent font through the logger given to Init.
 */
using Jboy;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

class LoadingScreenControl : MonoBehaviour
{
  // *******************************************
  // Loading screen

  private GameObject LoadingImage;
  private GameObject LoadingImageInner;
  private GameObject LoadingIndicatorImage;
  private GameObject LoadingIndicatorPartImage;
  private GameObject LoadingIndicatorAlignImage;
  private GameObject ConnectImage;
  private GameObject LoadingCanvas;
  private GameObject LargeBackground;

  private Transform IndicatorLeft;
  private Transform IndicatorRight;
  private Transform IndicatorCenter;

  public event EventHandler OnShowLoadingScreen;
  public event EventHandler OnHideLoadingScreen;
  public EventHandler OnUpdateButtonClick;
  private ILogger logger;

  private Text reconnectText;
  private Text attemptText;
  private Text percentText;
  private Text errorText;

  public void Init(ILogger logger)
  {
    this.logger = logger;
  }

  // Use this for initialization
  void Start()
  {
    // GameObject.Find searches the whole scene and returns only active objects, so any part that
    // is inactive when Start runs stays null.
    LoadingCanvas = GameObject.Find("LoadingCanvas");

    LoadingImage = GameObject.Find("LoadingImage");
    LoadingImageInner = GameObject.Find("Image");
    LoadingIndicatorImage = GameObject.Find("IndicatorBase");
    LoadingIndicatorPartImage = GameObject.Find("Indicator");
    LoadingIndicatorAlignImage = GameObject.Find("IndicatorAlignBase");
    LargeBackground = GameObject.Find("BCanvas");

    var go = GameObject.Find("IndicatorAlign");
    if (go != null)
    {
      // Enumerating a Transform visits its direct children; other names are ignored, and a later
      // child with the same name overwrites an earlier one.
      foreach(Transform t in go.transform)
      {
        switch (t.name)
        {
          case "Left":
            IndicatorLeft = t;
            break;
          case "Right":
            IndicatorRight = t;
            break;
          case "Center":
            IndicatorCenter = t;
            break;
        }
      }
    }

    if (LoadingImage != null)
    {
      // Connect is looked up as a sibling of LoadingImage; Transform lookup includes inactive
      // children, so a hidden icon is still found.
      Transform parentTransform = LoadingImage.transform.parent.FindChild("Connect");
      if (parentTransform != null)
      {
        ConnectImage = parentTransform.gameObject;
      }
    }

    go = GameObject.Find("Percent");
    if (go != null)
    {
      percentText = go.GetComponent<Text>();
    }
    go = GameObject.Find("ReconnectMessage");
    if (go != null)
    {
      reconnectText = go.GetComponent<Text>();
    }
    go = GameObject.Find("AttemptMessage");
    if (go != null)
    {
      attemptText = go.GetComponent<Text>();
    }
    go = GameObject.Find("ErrorMessage");
    if (go != null)
    {
      errorText = go.GetComponent<Text>();
    }
  }

  // Update is called once per frame
  void Update()
  {

  }

  /// <summary>
  /// Toggles only when the state differs; while _connectError is set, hide requests are ignored so
  /// the error icon stays visible.
  /// </summary>
  public void SetConnectVisible(bool visible)
  {
    if (ConnectImage != null)
    {
      if (ConnectImage.activeSelf && !visible && !_connectError)
      {
        ConnectImage.SetActive(false);
      }
      else if (!ConnectImage.activeSelf && visible)
      {
        ConnectImage.SetActive(true);
      }
    }
  }

  bool _connectError = false;
  /// <summary>
  /// The flag is set before SetConnectVisible, so clearing the error is not blocked by the old
  /// flag. An error stops the animation and tints the icon red; clearing restores the animation and
  /// white.
  /// </summary>
  public void SetConnectError(bool visible)
  {
    _connectError = visible;
    SetConnectVisible(visible);
    if (ConnectImage != null)
    {
      var animator = ConnectImage.GetComponent<Animator>();
      if (animator != null) animator.enabled = !visible;
      var image = ConnectImage.GetComponent<Image>();
      if (image != null) image.color = visible ? Color.red : Color.white;
    }
  }

  public void ShowIndicator(bool isShow, IndicatorAlign align)
  {
    if (LoadingIndicatorAlignImage != null)
    {
      // A zero scale hides the indicator as well as SetActive does.
      LoadingIndicatorAlignImage.transform.localScale = isShow ? Vector3.one : Vector3.zero;

      switch (align)
      {
        case IndicatorAlign.Left:
          if (IndicatorLeft != null)
          {
            // Setting transform.parent keeps the world position, which is why localPosition is
            // zeroed afterwards to snap the indicator onto the anchor.
            LoadingIndicatorAlignImage.transform.parent = IndicatorLeft;
          }
          break;
        case IndicatorAlign.Right:
          if (IndicatorRight != null)
          {
            LoadingIndicatorAlignImage.transform.parent = IndicatorRight;
          }
          break;
        case IndicatorAlign.Center:
          if (IndicatorCenter != null)
          {
            LoadingIndicatorAlignImage.transform.parent = IndicatorCenter;
          }
          break;
      }

      // Any other align value leaves the parent unchanged, but the position is still reset.
      LoadingIndicatorAlignImage.transform.localPosition = Vector3.zero;

      LoadingIndicatorAlignImage.SetActive(isShow);
    }
  }

  public void SetLoadingPercent(int percentValue)
  {
    if (percentText != null)
    {
      // 42 is shown as "42%".
      percentText.text = percentValue + "%";
    }
  }

  public void ShowMessage(string message)
  {
    // Assigns only when the text differs.
    if (errorText != null && errorText.text != message)
      errorText.text = message;
  }

  /// <summary>
  /// Changes only alpha on the indicator base, its part and the percent text, keeping each RGB.
  /// </summary>
  public void SetLoadingIndicatorAlpha(float alpha)
  {
    if (LoadingIndicatorImage != null)
    {
      var image = LoadingIndicatorImage.GetComponent<Image>();
      if (image != null)
      {
        image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
      }
    }
    if (LoadingIndicatorPartImage != null)
    {
      var image = LoadingIndicatorPartImage.GetComponent<Image>();
      if (image != null)
      {
        image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
      }
    }
    if (percentText != null)
    {
      percentText.color = new Color(percentText.color.r, percentText.color.g, percentText.color.b, alpha);
    }
  }

  public void SetLoadingImageAlpha(float alpha)
  {
    if (LoadingImage != null)
    {
      var image = LoadingImage.GetComponent<Image>();
      if (image != null)
      {
        image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
      }
    }

    if (LoadingImageInner != null)
    {
      var image = LoadingImageInner.GetComponent<Image>();
      if (image != null)
      {
        image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
      }
    }
  }

  /// <summary>
  /// The show and hide events fire only on real transitions. On show, alpha is reset to 1 before
  /// activation so an earlier fade cannot leave the image transparent.
  /// </summary>
  public void SetLoadingImageVisible(bool visible)
  {

    if (LoadingImage != null)
    {
      if (LoadingImage.activeSelf && !visible)
      {
        LoadingImage.SetActive(false);
        if (OnHideLoadingScreen != null)
        {
          OnHideLoadingScreen(this, EventArgs.Empty);
        }
      }
      else if (!LoadingImage.activeSelf && visible)
      {
        SetLoadingImageAlpha(1f);
        LoadingImage.SetActive(true);
        if (OnShowLoadingScreen != null)
        {
          OnShowLoadingScreen(this, EventArgs.Empty);
        }
      }

    }

    // The indicator base follows the same visibility without raising events.
    if (LoadingIndicatorImage != null)
    {
      if (LoadingIndicatorImage.activeSelf && !visible)
      {
        LoadingIndicatorImage.SetActive(false);
      }
      else if (!LoadingIndicatorImage.activeSelf && visible)
      {
        LoadingIndicatorImage.SetActive(true);
      }
    }
  }

  /// <summary>
  /// Logs every glyph of the percent font and collects up to 15 glyphs whose width is below 1 or
  /// whose size is below 1, including their uv and vert rects. If any were collected, it sends one
  /// warning carrying a type code.
  /// </summary>
  public void CheckFonts()
  {
    if (percentText != null)
    {
      var font = percentText.font;
      if (font != null)
      {
        var sb = new StringBuilder();
        int count = 0;

        int type = 0;

        for (int i = 0; i < font.characterInfo.Length; i++)
        {
          if (logger != null)
          {
            logger.Send(string.Format("FONT {0} CHARACTER {1} /// size = {2} / width = {3}", font.name, font.characterInfo[i].index, font.characterInfo[i].size, font.characterInfo[i].width));
          }

          // Types 1 and 2 are set only while type is still 0, but type 3 overrides at any point: a
          // glyph with width 0 and size 12 gives 1, and a later one with both 0 gives 3.
          if (type == 0 && font.characterInfo[i].width < 1f && font.characterInfo[i].size >= 1)
          {
            type = 1;
          }

          if (type == 0 && font.characterInfo[i].width >= 1f && font.characterInfo[i].size < 1)
          {
            type = 2;
          }

          if (type != 3 && font.characterInfo[i].width < 1f && font.characterInfo[i].size < 1)
          {
            type = 3;
          }

          if ((font.characterInfo[i].width < 1f || font.characterInfo[i].size < 1) && count < 15)
          {
            count++;

            Rect uv = font.characterInfo[i].uv;
            string strUv = string.Format("uv : {0} {1} {2} {3}", uv.xMin, uv.xMax, uv.yMin, uv.yMax);
            uv = font.characterInfo[i].vert;
            string strVert = string.Format("vert : {0} {1} {2} {3}", uv.xMin, uv.xMax, uv.yMin, uv.yMax);

            sb.AppendLine(string.Format("FONT {0} CHARACTER {1} /// size = {2} / width = {3} {4} {5}", font.name, font.characterInfo[i].index, font.characterInfo[i].size, font.characterInfo[i].width, strUv, strVert));
          }
        }

        if (count > 0 && logger != null)
          logger.Send("FONT IS EMPTY - type " + type, sb.ToString(), ErrorLevel.warning);
      }
    }
  }

  public void SetLargeBackgroundVisible(bool visible)
  {
    // XOR is true only when the current state differs from visible, so SetActive runs only on a
    // change.
    if (LargeBackground != null && LargeBackground.activeSelf ^ visible)
    {
      LargeBackground.SetActive(visible);
    }
  }
}
