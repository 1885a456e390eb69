using System.Collections.Generic;
using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// Keeps instances of prefabs for reuse. Sleeping instances are inactive children of the pool;
    /// a taken instance is woken (activated, then OnPoolAwake) and goes back with
    /// PooledGameObject.Release (OnPoolSleep, then deactivated under the pool).
    /// </summary>
    public class GameObjectPool : MonoBehaviour
    {
        private readonly Dictionary<GameObject, Stack<PooledGameObject>> sleeping = new Dictionary<GameObject, Stack<PooledGameObject>>();

        /// <summary>Makes count sleeping instances of prefab ahead of use.</summary>
        public void PrePool(GameObject prefab, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Return(Create(prefab));
            }
        }

        /// <summary>A sleeping instance of prefab, woken, or a new one when none sleeps; null for no prefab.</summary>
        public T TryGetC<T>(T prefab) where T : Component
        {
            if (prefab == null)
            {
                return null;
            }
            return Take(prefab.gameObject).GetComponent<T>();
        }

        private GameObject Take(GameObject prefab)
        {
            PooledGameObject pooled = null;
            Stack<PooledGameObject> stack;
            if (sleeping.TryGetValue(prefab, out stack))
            {
                while (stack.Count > 0 && pooled == null)
                {
                    pooled = stack.Pop();
                }
            }
            if (pooled == null)
            {
                pooled = Create(prefab);
            }
            pooled.IsSleeping = false;
            pooled.gameObject.SetActive(true);
            pooled.NotifyPoolAwake();
            return pooled.gameObject;
        }

        private PooledGameObject Create(GameObject prefab)
        {
            GameObject instance = Instantiate(prefab, transform, false);
            PooledGameObject pooled = instance.AddMissingComponent<PooledGameObject>();
            pooled.Pool = this;
            pooled.Prefab = prefab;
            return pooled;
        }

        internal void Return(PooledGameObject pooled)
        {
            if (pooled.IsSleeping)
            {
                return;
            }
            pooled.IsSleeping = true;
            pooled.NotifyPoolSleep();
            pooled.gameObject.SetActive(false);
            pooled.transform.SetParent(transform, false);

            Stack<PooledGameObject> stack;
            if (!sleeping.TryGetValue(pooled.Prefab, out stack))
            {
                stack = new Stack<PooledGameObject>();
                sleeping[pooled.Prefab] = stack;
            }
            stack.Push(pooled);
        }
    }
}
