using UnityEngine;

/// <summary>
/// Шаблон инстанса в Зомбипедии
/// Задает настройки страницы
/// </summary>
public class ZombiepediaTemplateInstance : MonoBehaviour
{
    [SerializeField]
    private ZombiepediaPage content = null;
    [SerializeField]
    private bool leftPage = true;
    /// <summary>
    /// The inspector defaults describe a left page numbered 3 with Unit content for z_naked. Each
    /// instance in the prefab overrides them.
    /// </summary>
    [SerializeField]
    private int pageNumber = 3;
    [SerializeField]
    private ZombiepediaPageContent.ContentType contentType = ZombiepediaPageContent.ContentType.Unit;
    [SerializeField]
    private CreatureTemplate.CreatureType unitType = CreatureTemplate.CreatureType.z_naked;

    //--------------
    // PROPERTIES --
    //--------------

    /// <summary>
    /// Страница с контентом
    /// </summary>
    public ZombiepediaPage Content
    {
        get { return content; }
    }

    /// <summary>
    /// Лист левый? Или правый?
    /// </summary>
    public bool LeftPage
    {
        get { return leftPage; }
    }

    /// <summary>
    /// For editor ONLY
    /// </summary>
    public int PageNumber
    {
        get { return pageNumber; }
    }

    /// <summary>
    /// Тип контента, по которому мы будем инстанцить префаб в template-префабе ZombiepediaPage.
    /// </summary>
    public ZombiepediaPageContent.ContentType ContentType
    {
        get { return contentType; }
    }

    //--------------------
    // SWITCHABLE START --
    //--------------------

    /// <summary>
    /// For editor ONLY
    /// </summary>
    public CreatureTemplate.CreatureType UnitType
    {
        // UnitType is the only serialized field that code can change. The other fields keep their
        // inspector values.
        get { return unitType; }
        set { unitType = value; }
    }

    /// <summary>
    /// На кого мы заменяем эту страницу?
    /// </summary>
    public ZombiepediaPage SpawnedContent { get; set; }
    
    /// <summary>
    /// Какой контент мы заменяем? Только отложенное обновление
    /// </summary>
    public ZombiepediaPageContent ContentToApply { get; set; }
    
    //------------------
    // SWITCHABLE END --
    //------------------
}
