/*
 * Builds one zombiepedia page, either from a content prefab chosen by content type or from a ready
 * texture. Init(info) shows the sprite background, places and mirrors it for the left or right
 * side, and toggles the shadow. It also replaces any earlier content with a fresh instance of the
 * matching prefab. Init(texture, side) instead shows the texture in a RawImage and hides the
 * background and shadow; DeleteTexture clears that RawImage. GetContentPrefab only looks up the
 * prefab for a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Разворот/страница Зомбипедии
/// </summary>
public class ZombiepediaPage : MonoBehaviour
{
    private const int ExtraOffset = 4;

    [SerializeField]
    private Image background;

    [SerializeField]
    private ZombiepediaScriptable zombiepediaSprites;

    [SerializeField]
    private List<RelationContentTypeToPrefab> contentPrefabs;

    [SerializeField]
    private Image shadow;

    [SerializeField]
    private RawImage rawImage;

    private ZombiepediaPageContent currentContent;
    private RectTransform mainTransform;

    [Serializable]
    public class RelationContentTypeToPrefab
    {
        [SerializeField]
        private ZombiepediaPageContent.ContentType type;
        [SerializeField]
        private ZombiepediaPageContent prefab;
        
        //------------------
        // Properties -----
        //------------------

        public ZombiepediaPageContent.ContentType Type
        {
            get { return type; }
        }

        public ZombiepediaPageContent Prefab
        {
            get { return prefab; }
        }
    }

    public List<RelationContentTypeToPrefab> PrefabsList
    {
        get { return contentPrefabs; }
    }

    /// <summary>
    /// Инитится сразу от Init-метод контейнера: ZombiepediaPageContainer.Init()
    /// </summary>
    public void Init(ZombiepediaInitInfo info)
    {
        // The transform is cached here and only here. SetLeftPosition and SetRightPosition use it,
        // so they must run after this.
        if (mainTransform == null)
        {
            mainTransform = (RectTransform)transform;
        }

        background.gameObject.SetActive(true);
        rawImage.gameObject.SetActive(false);

        //выбираем тип и сайз
        background.sprite = zombiepediaSprites.Page_left;
        // Both sides start from the left-page sprite; Shaded content swaps in the shaded version.
        if (info.ContentType == ZombiepediaPageContent.ContentType.Shaded)
        {
            background.sprite = zombiepediaSprites.Page_left_shaded;
        }
        
        if (info.PageSide == ZombiepediaMenu.PageSideType.Left)
        {
            SetLeftPosition();
            shadow.gameObject.SetActive(false);
        }
        else
        {
            SetRightPosition();
            // The shadow appears only on right pages whose content is not Shaded.
            shadow.gameObject.SetActive(info.ContentType != ZombiepediaPageContent.ContentType.Shaded);
        }

        if (currentContent != null)//Завуалировано - при вызове Init дважды null.
        {
            Destroy(currentContent.gameObject);
        }

        // ContentType None leaves the page without content. Any other type must have an entry in
        // contentPrefabs, otherwise this throws.
        if (info.ContentType != ZombiepediaPageContent.ContentType.None)
        {
            var contentPrefab = contentPrefabs.FirstOrDefault(c => c.Type == info.ContentType);
            if (contentPrefab == null)
            {
                throw new InvalidOperationException("Failed to find zombipedia content type: " + info.ContentType);
            }

            currentContent = Instantiate(contentPrefab.Prefab);
            // worldPositionStays is false, so the content keeps its prefab layout relative to the
            // page.
            currentContent.transform.SetParent(transform, false);
            currentContent.Init(info, false);
        }
    }

    public void Init(Texture texture, ZombiepediaMenu.PageSideType pageSide)
    {
        background.gameObject.SetActive(false);
        shadow.gameObject.SetActive(false);
        rawImage.gameObject.SetActive(true);
        rawImage.texture = texture;

        if (currentContent != null)//Завуалировано - при вызове Init дважды null.
        {
            Destroy(currentContent.gameObject);
        }
    }

    public void DeleteTexture()
    {
        rawImage.texture = null;
    }

    private void SetLeftPosition()
    {
        mainTransform.anchoredPosition = new Vector2(-93, -128);

        background.rectTransform.localScale = new Vector3(1, 1, 1);
        background.rectTransform.anchoredPosition = Vector2.zero;
    }

    private void SetRightPosition()
    {
        // A right page sits 4 units further left than a left page (-97 against -93).
        mainTransform.anchoredPosition = new Vector2(-97, -128);

        // The left-page sprite is mirrored with an x scale of -1 and shifted 189 units on x for
        // right pages.
        background.rectTransform.localScale = new Vector3(-1, 1, 1);
        background.rectTransform.anchoredPosition = new Vector2(189, 0);
    }

    /// <summary>
    /// Достаем префаб контента
    /// </summary>
    /// <param name="info"></param>
    /// <returns></returns>
    public ZombiepediaPageContent GetContentPrefab(ZombiepediaInitInfo info)
    {
        // Unlike Init, a missing type returns null here instead of throwing.
        var contentPrefab = contentPrefabs.FirstOrDefault(c => c.Type == info.ContentType);
        if (contentPrefab == null)
        {
            return null;
        }

        return contentPrefab.Prefab;
    }
}
