/*
 * Save and load hooks that each take a local and a server endpoint, plus a cleanup step before
 * loading.
 */
namespace SaveGame
{
    public interface ISaveable
    {
        void OnSave(ISaver saverLocal, ISaver saverServer);

        void CleanupBeforeOnLoad();

        void OnLoad(ILoader loaderLocal, ILoader loaderServer);
    }
}
