using UnityEngine;
using UnityEngine.UI;

// A raw image that draws only its colour (and its material), never a texture.
public class ImageWithoutTexture : RawImage
{
    public override Texture mainTexture
    {
        get { return s_WhiteTexture; }
    }
}
