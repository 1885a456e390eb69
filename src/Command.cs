using System;
using System.Collections.Generic;

/// <summary>
/// A list of listeners that Fire calls in the order they were added. A listener added or removed
/// while the command fires takes effect from the next Fire.
/// </summary>
public class Command
{
    private readonly List<Action> listeners = new List<Action>();

    public void AddListener(Action listener)
    {
        listeners.Add(listener);
    }

    public void RemoveListener(Action listener)
    {
        listeners.Remove(listener);
    }

    public void Fire()
    {
        foreach (var listener in listeners.ToArray())
        {
            listener();
        }
    }
}

public class Command<T>
{
    private readonly List<Action<T>> listeners = new List<Action<T>>();

    public void AddListener(Action<T> listener)
    {
        listeners.Add(listener);
    }

    public void RemoveListener(Action<T> listener)
    {
        listeners.Remove(listener);
    }

    public void Fire(T arg)
    {
        foreach (var listener in listeners.ToArray())
        {
            listener(arg);
        }
    }
}

public class Command<T1, T2>
{
    private readonly List<Action<T1, T2>> listeners = new List<Action<T1, T2>>();

    public void AddListener(Action<T1, T2> listener)
    {
        listeners.Add(listener);
    }

    public void RemoveListener(Action<T1, T2> listener)
    {
        listeners.Remove(listener);
    }

    public void Fire(T1 arg1, T2 arg2)
    {
        foreach (var listener in listeners.ToArray())
        {
            listener(arg1, arg2);
        }
    }
}
