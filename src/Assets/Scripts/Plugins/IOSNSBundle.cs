using System;
using System.IO;
using UnityEngine;

namespace Plugins
{
    // The app bundle's App Store receipt (NSBundle's appStoreReceiptURL: StoreKit/receipt in the bundle), base64-encoded;
    // null when the bundle holds none (not installed from the App Store, or not on iOS).
    public static class IOSNSBundle
    {
        public static string GetBase64EncodedAppStoreReceipt()
        {
            string path = Path.Combine(Path.GetDirectoryName(Application.dataPath), "StoreKit", "receipt");
            return File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : null;
        }
    }
}
