/*
 * Write-side counterpart of ILoader: SaveItem overloads cover the same ten concrete types but have
 * no generic form. EnterSubtree and LeaveSubtree match the loader's signatures, including the -1
 * default index, and SaverVersion parallels LoaderVersion.
 */
using System;
using Newtonsoft.Json.Linq;

namespace SaveGame
{
    public interface ISaver
    {
        int SaverVersion { get; }

        void SaveItem(string itemName, int value);

        void SaveItem(string itemName, DateTime value);

        void SaveItem(string itemName, TimeSpan value);

        void SaveItem(string itemName, float value);

        void SaveItem(string itemName, bool value);

        void SaveItem(string itemName, long value);

        void SaveItem(string itemName, ulong value);

        void SaveItem(string itemName, string value);

        void SaveItem(string itemName, JObject value);

        void SaveItem(string itemName, JArray value);

        void SaveToStorage();

        void EnterSubtree(string itemName, int arrayElement = -1);

        void LeaveSubtree();
    }
}
