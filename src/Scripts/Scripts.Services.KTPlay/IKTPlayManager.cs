/*
 * Manager contract with availability and showing flags, each paired with a change event, a map
 * from game deep links to IDs, a method that instantiates and returns a starter object, and a
 * method that opens a deep link.
 */
using System;
using
 System.Collections.Generic;

public interface IKTPlayManager
{
    event Action NowAvailableChanged;

    event Action NowKTPlayShowingChanged;

    Dictionary<string, string> GameDeepLinkToKTplayID { get; }

    bool SupportedEnviroment { get; }

    bool ObjectInstantiated { get; }

    bool NowKTPlayEnabled { get; }

    bool NowKTPlayShowing { get; }

    KTPlayStarter InstantiateKTP();

    void OpenDeepLink(string deeplinkID);
}
