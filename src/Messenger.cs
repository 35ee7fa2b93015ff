using System;
using System.Collections.Generic;

/// <summary>
/// Game-wide event bus keyed by event name (see GameManager for the names). Listeners stay until
/// removed, across scenes; removing one never added does nothing, and a listener may remove
/// itself (or others) while being called.
/// </summary>
public static class Messenger
{
    private static readonly Dictionary<string, List<Delegate>> s_listeners = new Dictionary<string, List<Delegate>>();

    public static void AddListener(string eventType, Action handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T>(string eventType, Action<T> handler)
    {
        Add(eventType, handler);
    }

    public static void RemoveListener(string eventType, Action handler)
    {
        Remove(eventType, handler);
    }

    public static void RemoveListener<T>(string eventType, Action<T> handler)
    {
        Remove(eventType, handler);
    }

    public static void DispatchEvent(string eventType)
    {
        foreach (var d in Snapshot(eventType))
        {
            var call = d as Action;
            if (call != null)
                call();
        }
    }

    public static void DispatchEvent<T>(string eventType, T arg)
    {
        foreach (var d in Snapshot(eventType))
        {
            var call = d as Action<T>;
            if (call != null)
                call(arg);
        }
    }

    private static void Add(string eventType, Delegate handler)
    {
        if (handler == null)
            return;
        List<Delegate> list;
        if (!s_listeners.TryGetValue(eventType, out list))
        {
            list = new List<Delegate>();
            s_listeners[eventType] = list;
        }
        list.Add(handler);
    }

    private static void Remove(string eventType, Delegate handler)
    {
        List<Delegate> list;
        if (handler == null || !s_listeners.TryGetValue(eventType, out list))
            return;
        list.Remove(handler);
        if (list.Count == 0)
            s_listeners.Remove(eventType);
    }

    // Dispatch walks a copy, so handlers may add or remove listeners while it runs.
    private static Delegate[] Snapshot(string eventType)
    {
        List<Delegate> list;
        if (!s_listeners.TryGetValue(eventType, out list))
            return new Delegate[0];
        return list.ToArray();
    }
}
