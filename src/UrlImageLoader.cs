/*
 * Downloads an image from a URL and shows it on this object's Image. Setting Url to a new value
 * raises a flag. The next Update while the object is active hides the image and starts a download
 * coroutine. On receiving a texture, the coroutine replaces the previous sprite and texture and
 * makes the image visible.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Reflection;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class UrlImageLoader : MonoBehaviour 
{
    Image image;

    Sprite sprite;

    bool loading;

    string url = string.Empty;

    public string Url
    {
        get { return url; }
        set
        {
            if (value != url)
            {
                url = value;
                loading = true;
            }
        }
    }
    
    void Start()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {
        if (this.gameObject.activeSelf)
        {
            if (loading)//нельзя делать много раз
            {
                if (image != null)
                    image.color = Color.clear;
                loading = false;
                LoadImage();
            }
        }
    }

    public void LoadImage()
    {
        StartCoroutine(RealLoadImage());
    }

    public void Destroy()
    {
        if (sprite != null)
        {
            // Fully qualified so these call Object.Destroy rather than this parameterless Destroy
            // method.
            UnityEngine.Object.Destroy(sprite.texture);
            UnityEngine.Object.Destroy(sprite);
        }
    }

    IEnumerator RealLoadImage()
    {
        // url is read when the coroutine starts, so each Url change starts its own download, and
        // the last one to finish with a texture sets the sprite.
        WWW imageURLWWW = new WWW(url);
        yield return imageURLWWW;

        Texture2D texture = imageURLWWW.texture;
        if (texture != null)
        {
            //Destroy old
            Destroy();

            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            sprite = Sprite.Create(texture, new Rect(0, 0, (float)texture.width, (float)texture.height), new Vector2());
            if (image != null)
            {
                image.sprite = sprite;
                if (sprite == null)
                {
                    image.color = Color.clear;
                }
                else
                    image.color = Color.white;
            }
        }
        yield return null;
    }
}
