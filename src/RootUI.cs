/*
 * Extends the base UI root with three things. It adds an overlay layer, an object pool parked off
 * to the side, and dialog setup that calls BaseDialog.Init(this) on every dialog added through the
 * overridden add methods. It also keeps a list of transition prefab names registered for random
 * use. ShowRandomTransition cycles through these names in registration order, or falls back to the
 * default transition when the list is empty or the feature flag is off.
 */
using System.Collections.Generic;
using com.torvinex.pangolin.config;
using com.torvinex.unityui;
using com.torvinex.utils;
using UnityEngine;

public class RootUI : SARootUI
{
    public const int SortOrder_OverlayLayer = 1500;

    public RectTransform OverlayLayer { get; private set; }

    private UIStates _ActiveUIState;
    public UIStates ActiveUIState
    {
        get
        {
            return _ActiveUIState;
        }
        set
        {
            _ActiveUIState = value;
            // Each assignment is logged, even when the value is unchanged.
            Debug.LogFormat("UIState set to {0}", value);
        }
    }

    public GameObjectPool Pool { get; private set; }

    protected override void Start()
    {
        base.Start();

        // The pool is moved to x = -5000 and then parented with worldPositionStays false, so that
        // offset is kept relative to this root.
        this.Pool = new GameObject("Pool", typeof(GameObjectPool)).GetComponent<GameObjectPool>();
        this.Pool.transform.localPosition = new Vector3(-5000f, 0f, 0f);
        this.Pool.transform.SetParent(base.transform, false);
    }

    private void PrewarmPool(string path, GameObjectPool pool)
    {
        // If no PoolPrewarmer asset is found at the path, the pool is left empty and nothing else
        // happens.
        PoolPrewarmer poolPrewarmer = ResourceCache.Load<PoolPrewarmer>(path);
        if (poolPrewarmer != null)
        {
            poolPrewarmer.Prewarm(pool);
        }
    }

    public override GameObject AddDialogPrefab(GameObject prefab)
    {
        var ret = base.AddDialogPrefab(prefab);
        var dialog = ret.GetComponent<BaseDialog>();
        if (dialog != null)
        {
            dialog.Init(this);
        }
        return ret;
    }

    public override T AddDialogPrefab<T>(T prefab)
    {
        var ret = base.AddDialogPrefab(prefab);
        var dialog = ret.GetComponent<BaseDialog>();
        if (dialog != null)
        {
            dialog.Init(this);
        }
        return ret;
    }

    /// <summary>
    /// This overload is the only add path that also calls DialogShown right after Init.
    /// </summary>
    public override T AddPrefabToLayer<T>(T prefab, RectTransform layer)
    {
        var ret = base.AddPrefabToLayer(prefab, layer);
        var dialog = ret.GetComponent<BaseDialog>();
        if (dialog != null)
        {
            dialog.Init(this);
            dialog.DialogShown();
        }
        return ret;
    }

    public override GameObject AddPrefabToLayer(GameObject prefab, RectTransform layer)
    {
        var ret = base.AddPrefabToLayer(prefab, layer);
        var dialog = ret.GetComponent<BaseDialog>();
        if (dialog != null)
        {
            dialog.Init(this);
        }
        return ret;
    }
    
    protected override void CreateLayers()
    {
        // The overlay layer is created before the base layers and gets sort order 1500.
        this.OverlayLayer = base.CreateLayer("Overlay", this._transform, SortOrder_OverlayLayer);
        
        base.CreateLayers();
    }


    List<string> randomTransitionNames = new List<string>();
    public void RegisterRandomTransition(SAUITransition prefab)
    {
        randomTransitionNames.Add(prefab.name);
        Transitions.RegisterTransitionType(prefab, prefab.name);
    }

    /// <summary>
    /// Round-robin cursor into randomTransitionNames. With three names, calls show 0, 1, 2, 0 and
    /// so on. The clamp keeps the index valid before use.
    /// </summary>
    int nextTransition = 0;
    public SAUITransitionLock ShowRandomTransition()
    {
        if (randomTransitionNames.Count == 0 || !FeatureFlags.RandomLoadingScreens)
        {
            return Transitions.Show((string)null);
        }
        else
        {
            nextTransition = Mathf.Clamp(nextTransition, 0, randomTransitionNames.Count-1);
            var ret = Transitions.Show(randomTransitionNames[nextTransition]);
            nextTransition++;
            nextTransition %= randomTransitionNames.Count; 
            return ret;
        }
    }
}
