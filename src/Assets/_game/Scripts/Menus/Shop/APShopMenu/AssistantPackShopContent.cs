/*
 * A shop block that owns an APshopContentController, made in Awake and switched on and off with
 * the component's OnEnable and OnDisable. Init fills InitInfo with a bundle type, hands it to the
 * controller, enables it if the block is active, and then refreshes it. Subclasses change how the
 * bundle type is chosen and what init and refresh do. ShopContent_relation pairs a content type
 * with a block for the inspector.
 */
using System;
using UnityEngine;

// A block of the shop that sells one bundle (an offer, a value pack): its labels and buy button run through
// APshopContentController while the block is shown.
public class AssistantPackShopContent : MonoBehaviour
{
    public enum ContentType
    {
        none,
        valuePack,
        starterPack,
        swatShopBundle,
        circusShopBundle,
        specopsShopBundle,
        heistShopBundle,
        currencyBundle,
    }

    [Serializable]
    public class ShopContent_relation
    {
        [SerializeField] private ContentType contentType;
        [SerializeField] private AssistantPackShopContent content;

        public ContentType ContentType
        {
            get { return contentType; }
        }

        public AssistantPackShopContent Content
        {
            get { return content; }
        }
    }

    [SerializeField] private APshopContentController.InitInfo initInfo;

    protected APshopContentController.InitInfo InitInfo
    {
        get { return initInfo; }
    }

    protected APshopContentController ContentController { get; set; }

    protected virtual void Awake()
    {
        ContentController = new APshopContentController();
    }

    protected virtual void OnEnable()
    {
        // A block with no bundle keeps its controller off; the state check keeps Enabled from
        // running twice.
        if (InitInfo.BundleType != Shop.ShopBundleType.None && !ContentController.ControllerEnabled)
        {
            ContentController.Enabled();
        }
    }

    protected virtual void OnDisable()
    {
        if (ContentController.ControllerEnabled)
        {
            ContentController.Disabled();
        }
    }

    public void Init(ContentType requireContentType)
    {
        CustomContentInit(requireContentType);
        if (isActiveAndEnabled)
        {
            // Unity calls OnEnable only on activation, so a block that is already active would
            // otherwise keep the newly initialised controller off.
            OnEnable();
        }
        CustomContentRefresh();
    }

    public void PrepareToHide()
    {
        // The buy button is locked first so it can't be pressed while the block hides.
        InitInfo.ButtonBuy.interactable = false;
        OnDisable();
    }

    protected virtual void CustomContentInit(ContentType requireContentType)
    {
        // The base ignores requireContentType and takes the shop's active bundle, through
        // GetShopBundleType.
        InitInfo.BundleType = GetShopBundleType(requireContentType);
        ContentController.Init(InitInfo);
    }

    protected virtual Shop.ShopBundleType GetShopBundleType(ContentType requireContentType)
    {
        return Shop.Instance.ActiveShopBundle;
    }

    protected virtual void CustomContentRefresh()
    {
        if (ContentController.ControllerEnabled)
        {
            // Disabling and enabling again makes a running controller take up the new InitInfo.
            ContentController.Disabled();
            ContentController.Enabled();
        }
    }
}
