/*
 * Places one copy of a prefab under this object and adapts the UI layout components around it.
 * Awake, or the first GetInstance call, builds the copy through CreateInstance. CreateInstance
 * clears the existing children, parents the new copy and then picks a sizing mode: copy this
 * object's sizeDelta, size this object through an active parent layout group, or shrink-wrap it
 * with a ContentSizeFitter and a HorizontalLayoutGroup. HasParentGroup decides which branch runs,
 * and AddFitter and AddGroup reuse components already present. The created object is kept in the
 * instance field that all methods share.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabInstance : MonoBehaviour
{
    [SerializeField] private GameObject prefab;
    /// <summary>
    /// When set, CreateInstance stops right after parenting the copy and changes no size or layout
    /// components.
    /// </summary>
    [SerializeField] private bool instantiateOnly;
    [SerializeField] private bool changeSize;
    [SerializeField] private bool instantiateOnAwake = true;

    private GameObject instance;

    private void Awake()
    {
        if (instance == null && instantiateOnAwake)
        {
            CreateInstance(false);
        }
    }

    /// <summary>
    /// Builds the copy on demand, so callers still get a component when instantiateOnAwake is off.
    /// </summary>
    public T GetInstance<T>()
    {
        if (instance == null)
            CreateInstance();

        return instance.GetComponent<T>();
    }

    public void CreateInstance(bool isEditor = false)
    {
        // Walks the children from the last index so that removals do not shift the ones still to
        // visit.
        for (var i = transform.childCount - 1; i >= 0; i--)
            transform.GetChild(i).gameObject.DestroyUniversal();

        if (!isEditor)
        {
            instance = Instantiate(prefab);
            // With worldPositionStays false, the prefab keeps its local position, scale and
            // anchors relative to this object.
            instance.transform.SetParent(transform, false);
        }

        if (instantiateOnly)
            return;

        var rt = transform as RectTransform;
        if (rt == null)
            return;

        var rtInstance = (RectTransform)instance.transform;

        if (rtInstance == null)
            return;

        if (changeSize)
        {
            rtInstance.sizeDelta = rt.sizeDelta;
        }
        else if (HasParentGroup())
        {
            // Preferred sizes are read before this object's fitter and element are removed. A zero
            // on either axis means the instance reports no usable preferred size.
            var prefX = LayoutUtility.GetPreferredWidth(rtInstance);
            var prefY = LayoutUtility.GetPreferredHeight(rtInstance);

            GetComponent<ContentSizeFitter>().DestroyUniversal();
            GetComponent<LayoutElement>().DestroyUniversal();

            // Without usable sizes or its own LayoutElement, the instance is stretched by a group
            // on this object. Child expansion is forced only when a size is zero.
            if (prefX == 0 || prefY == 0 || rtInstance.GetComponent<LayoutElement>() == null)
            {
                AddGroup(prefX == 0 || prefY == 0);
            }
            else
            {
                GetComponent<HorizontalLayoutGroup>().DestroyUniversal();

                // The parent group now reads this object's preferred size. For example, prefX 120
                // and prefY 40 give a 120×40 slot and a 120×40 instance.
                var layoutElement = gameObject.AddComponent<LayoutElement>();
                layoutElement.preferredWidth = prefX;
                layoutElement.preferredHeight = prefY;

                rtInstance.sizeDelta = new Vector2(prefX, prefY);
            }
        }
        else
        {
            GetComponent<LayoutElement>().DestroyUniversal();
            AddFitter();
            AddGroup(false);
        }
    }

    /// <summary>
    /// подбираем размер объекта
    /// </summary>
    private void AddFitter()
    {
        var fitter = GetComponent<ContentSizeFitter>();

        if (fitter == null)
            fitter = gameObject.AddComponent<ContentSizeFitter>();

        fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    private void AddGroup(bool childForceExpand)
    {
        var group = GetComponent<HorizontalLayoutGroup>();

        if (group == null)
            group = gameObject.AddComponent<HorizontalLayoutGroup>();

        group.childForceExpandWidth = childForceExpand;
        group.childForceExpandHeight = childForceExpand;
        group.childControlWidth = true;
        group.childControlHeight = true;
    }


    private bool HasParentGroup()
    {
        // A host that asks to be ignored by layout is treated as having no parent group.
        if (GetComponent(typeof(ILayoutIgnorer)) is ILayoutIgnorer ignorer && ignorer.ignoreLayout)
            return false;

        if (transform.parent is RectTransform parent)
        {
            var group = parent.GetComponent(typeof(ILayoutGroup)) as Behaviour;

            if (group != null && group.enabled)
                return true;
        }

        return false;
    }
}
