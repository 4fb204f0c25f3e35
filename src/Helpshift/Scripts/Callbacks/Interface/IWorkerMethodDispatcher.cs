/*
 * Dispatches a call named by a method identifier and an api string, with its arguments passed as
 * an object array.
 */
namespace Helpshift
{
    public interface IWorkerMethodDispatcher
    {
        void resolveAndCallApi(string methodIdentifier, string api, object[] args);
    }
}
