using System.Collections.Generic;
using UnityEngine;

namespace com.torvinex.unityui
{
    /// <summary>
    /// The root of the UI. Awake makes the layers (subclasses add theirs in CreateLayers), so they
    /// exist as soon as the root is instantiated; the root keeps itself across scene loads. Dialogs
    /// go on the dialog layer and on top of the Dialogs stack; other prefabs go on the layer given.
    /// </summary>
    public class SARootUI : MonoBehaviour
    {
        public const int SortOrder_DialogLayer = 0;
        public const int SortOrder_TransitionLayer = 1000;

        protected Transform _transform;

        private readonly List<KeyValuePair<int, RectTransform>> layers = new List<KeyValuePair<int, RectTransform>>();

        public RectTransform DialogLayer { get; private set; }

        public RectTransform TransitionLayer { get; private set; }

        public SAUIDialogStack Dialogs { get; private set; }

        public SAUITransitions Transitions { get; private set; }

        private void Awake()
        {
            _transform = transform;
            DontDestroyOnLoad(_transform.root.gameObject);
            Dialogs = new SAUIDialogStack();
            Transitions = new SAUITransitions(this);
            CreateLayers();
        }

        protected virtual void Start()
        {
        }

        protected virtual void CreateLayers()
        {
            DialogLayer = CreateLayer("Dialogs", _transform, SortOrder_DialogLayer);
            TransitionLayer = CreateLayer("Transitions", _transform, SortOrder_TransitionLayer);
        }

        /// <summary>
        /// Makes a full-screen layer under parent. Layers are kept in sort order among the parent's
        /// children, lowest first, so a higher sort order is drawn over a lower one.
        /// </summary>
        protected RectTransform CreateLayer(string name, Transform parent, int sortOrder)
        {
            var layer = (RectTransform)new GameObject(name).transform;
            layer.SetParent(parent, false);

            layers.Add(new KeyValuePair<int, RectTransform>(sortOrder, layer));
            layers.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (KeyValuePair<int, RectTransform> entry in layers)
            {
                if (entry.Key > sortOrder && entry.Value != null && entry.Value.parent == parent)
                {
                    // Re-adding moves it to the end of the parent's children.
                    entry.Value.SetParent(null, false);
                    entry.Value.SetParent(parent, false);
                }
            }
            return layer;
        }

        public virtual GameObject AddDialogPrefab(GameObject prefab)
        {
            GameObject instance = Instantiate(prefab, DialogLayer, false);
            PushDialog(instance);
            return instance;
        }

        public virtual T AddDialogPrefab<T>(T prefab) where T : Component
        {
            T instance = Instantiate(prefab, DialogLayer, false);
            PushDialog(instance.gameObject);
            return instance;
        }

        public virtual T AddPrefabToLayer<T>(T prefab, RectTransform layer) where T : Component
        {
            return Instantiate(prefab, layer, false);
        }

        public virtual GameObject AddPrefabToLayer(GameObject prefab, RectTransform layer)
        {
            return Instantiate(prefab, layer, false);
        }

        private void PushDialog(GameObject instance)
        {
            var dialog = instance.GetComponent<BaseDialog>();
            if (dialog != null)
            {
                Dialogs.Push(dialog);
            }
        }
    }
}
