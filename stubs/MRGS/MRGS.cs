// Stand-in for MRGS (My.com MRGS SDK): service start/stop, local users, payment info; MRGS servers are not here.
using System.Collections.Generic;
using UnityEngine;

namespace MRGS
{
    public interface IMRGSServerDataDelegate
    {
        void loadServerDataDidFinished(string jsonString);
    }

    public class MRGService
    {
        static readonly MRGService instance = new MRGService();

        public static MRGService getInstance()
        {
            return instance;
        }

        // The server data never arrives (no server), so the delegate is not called.
        public void init(IMRGSServerDataDelegate serverDataDelegate, string appId, string secret)
        {
            Debug.Log("MRGService.init appId=" + appId);
        }

        public void onStart()
        {
            Debug.Log("MRGService.onStart");
        }

        public void onStop()
        {
            Debug.Log("MRGService.onStop");
        }
    }

    // Users are kept by the SDK on the device; here for the run.
    public class MRGSUsers
    {
        static readonly MRGSUsers instance = new MRGSUsers();

        readonly List<MRGSUser> users = new List<MRGSUser>();

        public static MRGSUsers getInstance()
        {
            return instance;
        }

        public List<MRGSUser> getAllUsers()
        {
            return new List<MRGSUser>(users);
        }

        public void registerUserWithId(string userId)
        {
            if (!users.Exists(u => u.UserId == userId))
            {
                users.Add(new MRGSUser(userId));
            }
        }

        public bool authorizeUserWithId(string userId)
        {
            return users.Exists(u => u.UserId == userId);
        }

        public class MRGSUser
        {
            internal MRGSUser(string userId)
            {
                UserId = userId;
            }

            public string UserId { get; private set; }
        }
    }

    public class MRGSBank
    {
        static readonly MRGSBank instance = new MRGSBank();

        public static MRGSBank getInstance()
        {
            return instance;
        }

        public void sendPaymentInfo(string jsonSKProduct, string jsonSKPaymentTransaction)
        {
            // Only logged: unlike the SDK, the purchase never reaches MRGS servers.
            Debug.Log("MRGSBank.sendPaymentInfo " + jsonSKProduct + " " + jsonSKPaymentTransaction + ": MRGS servers are not reachable");
        }
    }
}
