using SaveGame;

// The short forms of ILoader.LoadItem: the value itself, or whether it was found. Outside the SaveGame namespace, so
// that the loaders' users that name SaveGame.ILoader in full see them too.
public static class LoaderExtensions
{
    public static T LoadItem<T>(this ILoader loader, string itemName, T defaultValue)
    {
        T value;
        loader.LoadItem<T>(itemName, out value, defaultValue);
        return value;
    }

    public static bool LoadItem<T>(this ILoader loader, string itemName, out T value)
    {
        return loader.LoadItem<T>(itemName, out value, default(T));
    }
}
