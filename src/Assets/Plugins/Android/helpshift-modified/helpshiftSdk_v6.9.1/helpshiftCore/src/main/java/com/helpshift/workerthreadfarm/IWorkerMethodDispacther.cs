/*
 * Declares a single call that routes a named API call with its arguments.
 */
namespace Helpshift
{
    public interface IWorkerMethodDispacther
    {
        void resolveAndCallApi(string methodIdentifier, string api, object[] args);
    }
}
