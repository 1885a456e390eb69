using System;
using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>A data asset listing prefabs and how many of each a pool makes ahead of use.</summary>
    public class PoolPrewarmer : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public GameObject Prefab;
            public int Count;
        }

        public Entry[] Entries = new Entry[0];

        public void Prewarm(GameObjectPool pool)
        {
            foreach (Entry entry in Entries)
            {
                if (entry != null && entry.Prefab != null && entry.Count > 0)
                {
                    pool.PrePool(entry.Prefab, entry.Count);
                }
            }
        }
    }
}
