using UnityEngine;

/// <summary>
/// Содержимое страницы Зомбипедии: слоты с элементами (имя, описание, линии...), заполняемые по данным страницы.
/// </summary>
public class ZombiepediaPageContent : MonoBehaviour
{
    public enum ContentType
    {
        None,
        FirstPage,
        LastPage,
        Unit,
        BossPage,
        Unknown,
        Common,
        Shaded
    }

    /// <summary>
    /// debugFlag - страница без текстов (проверка выхода за максимумы кэша).
    /// </summary>
    public void Init(ZombiepediaInitInfo info, bool debugFlag)
    {
        if (debugFlag)
        {
            info.DebugFlag = true;
        }

        foreach (var slot in GetComponentsInChildren<ZombiepediaSlot>(true))
        {
            slot.InstantiateElement(info);
        }
    }
}
