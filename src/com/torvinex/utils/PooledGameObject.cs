using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// Ties an instance to the pool that made it and passes the pool's wake and sleep on to the
    /// instance's IPoolableGameObject components.
    /// </summary>
    public class PooledGameObject : MonoBehaviour
    {
        /// <summary>The pool the instance came from; null for an object not made by a pool.</summary>
        public GameObjectPool Pool { get; internal set; }

        internal GameObject Prefab;

        internal bool IsSleeping;

        /// <summary>Gives a pooled object back to its pool; any other object is destroyed.</summary>
        public static void Release(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }
            var pooled = gameObject.GetComponent<PooledGameObject>();
            if (pooled != null && pooled.Pool != null)
            {
                pooled.Pool.Return(pooled);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        internal void NotifyPoolAwake()
        {
            foreach (IPoolableGameObject poolable in gameObject.GetComponents<IPoolableGameObject>())
            {
                poolable.OnPoolAwake();
            }
        }

        internal void NotifyPoolSleep()
        {
            foreach (IPoolableGameObject poolable in gameObject.GetComponents<IPoolableGameObject>())
            {
                poolable.OnPoolSleep();
            }
        }
    }
}
