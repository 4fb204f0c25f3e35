/// <summary>
/// Структура с данными для инита уже радикально изменившейся страницы Зомбипедии
/// </summary>
public class ZombiepediaInitInfo
{
    public ZombiepediaInitInfo()
    {
        // These are the defaults. With ContentType None, ZombiepediaPage.Init sets up only the
        // background and spawns no content.
        PageSide = ZombiepediaMenu.PageSideType.None;
        UnitType = CreatureTemplate.CreatureType.None;
        ContentType = ZombiepediaPageContent.ContentType.None;
        PageNumber = 0;
        DebugFlag = false;
    }

    /// <summary>
    /// Тип страницы - левая или правая
    /// </summary>
    public ZombiepediaMenu.PageSideType PageSide { get; set; }

    /// <summary>
    /// Вытаскиваем данные о юньке - тайп
    /// </summary>
    public CreatureTemplate.CreatureType UnitType { get; set; }

    /// <summary>
    /// Вытаскиваем данные о страничке - тайп
    /// </summary>
    public ZombiepediaPageContent.ContentType ContentType { get; set; }

    /// <summary>
    /// Номер страницы - только для Info-контента.
    /// </summary>
    public int PageNumber { get; set; }

    /// <summary>
    /// Флажок для проверки выхода за максимумы кэша
    /// </summary>
    public bool DebugFlag { get; set; }

    //-------------------
    // PUBLIC METHODS --
    //-------------------

    public override string ToString()
    {
        // Lists every field on one line, in declaration order.
        return string.Format("Side: {0}; Unit: {1}; Content: {2}; Page: {3}; Debug: {4}", 
            PageSide, UnitType, ContentType, PageNumber, DebugFlag);
    }
}
