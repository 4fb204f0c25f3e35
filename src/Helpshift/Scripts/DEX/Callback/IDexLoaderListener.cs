/*
 * Listener contract with one parameterless notification for a finished dex load.
 */
using UnityEngine;

namespace Helpshift
{
    public interface IDexLoaderListener
    {
        void onDexLoaded();
    }
}
