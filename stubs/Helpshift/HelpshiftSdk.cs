// Stand-in for Helpshift.HelpshiftSdk (Helpshift SDK for Unity): the support screens have no native side here, so
// showing one is logged.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static readonly HelpshiftSdk instance = new HelpshiftSdk();

        public static HelpshiftSdk getInstance()
        {
            return instance;
        }

        public void showFAQs(Dictionary<string, object> configMap)
        {
            Debug.Log("HelpshiftSdk.showFAQs " + Describe(configMap));
        }

        public void showConversation(Dictionary<string, object> configMap)
        {
            Debug.Log("HelpshiftSdk.showConversation " + Describe(configMap));
        }

        static string Describe(Dictionary<string, object> configMap)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(configMap);
        }
    }
}
