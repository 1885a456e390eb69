using System;
using System.Collections.Generic;

/// <summary>
/// Listeners with three arguments, called by Dispatch in the order they were added. A listener
/// added or removed during a Dispatch takes effect from the next one.
/// </summary>
public class Signal<A, B, C>
{
    private readonly List<Action<A, B, C>> listeners = new List<Action<A, B, C>>();

    public void Add(Action<A, B, C> listener)
    {
        listeners.Add(listener);
    }

    /// <summary>
    /// Adds the listener only if it is not already there, so repeated calls leave one copy.
    /// </summary>
    public void AddUnique(Action<A, B, C> listener)
    {
        if (!listeners.Contains(listener))
        {
            listeners.Add(listener);
        }
    }

    public void Remove(Action<A, B, C> listener)
    {
        listeners.Remove(listener);
    }

    public void Dispatch(A a, B b, C c)
    {
        foreach (var listener in listeners.ToArray())
        {
            listener(a, b, c);
        }
    }
}
