// Stand-in for the game's assembly: ZNetView and its routed RPC handlers; calls run locally with this peer as sender (plain, only what Larder calls).
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class RoutedMethodBase
{
    public abstract void Invoke(long sender, object[] parameters);

    // A package is handed over as a fresh copy read from its start, as if it had crossed the network.
    public static object Received(object parameter) => parameter is ZPackage package ? new ZPackage(package.GetArray()) : parameter;
}

public class RoutedMethod : RoutedMethodBase
{
    public Action<long> m_action;
    public RoutedMethod(Action<long> action) => m_action = action;
    public override void Invoke(long sender, object[] parameters) => m_action(sender);
}

public class RoutedMethod<T> : RoutedMethodBase
{
    public Action<long, T> m_action;
    public RoutedMethod(Action<long, T> action) => m_action = action;
    public override void Invoke(long sender, object[] parameters) => m_action(sender, (T)Received(parameters[0]));
}

public class RoutedMethod<T, U> : RoutedMethodBase
{
    public Action<long, T, U> m_action;
    public RoutedMethod(Action<long, T, U> action) => m_action = action;
    public override void Invoke(long sender, object[] parameters) =>
        m_action(sender, (T)Received(parameters[0]), (U)Received(parameters[1]));
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;
    public Dictionary<int, RoutedMethodBase> m_functions = new Dictionary<int, RoutedMethodBase>();

    public void Awake()
    {
        m_functions = new Dictionary<int, RoutedMethodBase>();
        if (ZDOMan.instance != null)
            m_zdo = ZDOMan.instance.CreateNewZDO(Utils.GetPrefabName(gameObject).GetStableHashCode());
    }

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.GetOwner() == ZNet.GetUID();
    public bool HasOwner() => m_zdo != null && m_zdo.HasOwner();
    public void ClaimOwnership() => m_zdo?.SetOwner(ZNet.GetUID());
    public ZDO GetZDO() => m_zdo;

    public void Register(string name, Action<long> f) => m_functions.Add(name.GetStableHashCode(), new RoutedMethod(f));
    public void Register<T>(string name, Action<long, T> f) => m_functions.Add(name.GetStableHashCode(), new RoutedMethod<T>(f));
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions.Add(name.GetStableHashCode(), new RoutedMethod<T, U>(f));

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo != null ? m_zdo.GetOwner() : 0L, method, parameters);

    /// <summary>
    /// Calls to any other peer are silently dropped in this stub, where the game routes them over
    /// the network; target 0, which the game sends to every peer, only runs here.
    /// </summary>
    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (target != 0L && target != ZNet.GetUID())
            return;
        if (m_zdo != null && m_functions.TryGetValue(method.GetStableHashCode(), out RoutedMethodBase handler))
            handler.Invoke(ZNet.GetUID(), parameters);
    }
}
