// Stand-in for PUN's PhotonView, [PunRPC], PhotonTargets, PhotonMessageInfo and PhotonPlayer: RPCs run on this client, the only one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class PhotonPlayer
{
    internal int id = -1;
    internal PhotonPlayer(bool isLocal) { IsLocal = isLocal; }

    public int ID { get { return id; } }
    public bool IsLocal { get; private set; }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }
}

public class PhotonView : Component
{
    public int viewID;
    public int ownerId;

    // The owner's objects are its own; the master takes the rest (scene objects), and this client is
    // master offline and in any room it is in.
    public bool isMine { get { return ownerId == PhotonNetwork.player.ID || PhotonNetwork.isMasterClient; } }

    // A scene object's view gets a scene ID (below 1000) when it first wakes.
    internal override void EngineActivation(bool active)
    {
        if (active && viewID == 0) viewID = PhotonNetwork.AllocateViewId(0);
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        // Others targets are dropped here, because no other client exists. PUN sends these calls
        // to the other players in the room.
        if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered) return;
        if (target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient) return;
        // Buffered and ViaServer targets also run at once here, and nothing is kept for players
        // who join later. PUN runs ViaServer calls only when the server sends them back.
        Execute(methodName, parameters ?? new object[0]);
    }

    void Execute(string methodName, object[] args)
    {
        if (!gameObject.activeInHierarchy) return;
        // The timestamp is local real time since start-up, not the server time that PUN gives, and
        // the sender is always the local player.
        var info = new PhotonMessageInfo(PhotonNetwork.player, Time.realtimeSinceStartup, this);
        bool found = false;
        foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
        {
            foreach (MethodInfo m in RpcMethods(mb.GetType(), methodName))
            {
                object[] values = Bind(m.GetParameters(), args, info);
                if (values == null) continue;
                found = true;
                object result = null;
                try { result = m.Invoke(mb, values); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                var routine = result as IEnumerator;
                if (routine != null) mb.StartCoroutine(routine);
                break;
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: "
                + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name).ToArray()));
    }

    static readonly Dictionary<string, MethodInfo[]> rpcCache = new Dictionary<string, MethodInfo[]>();
    static MethodInfo[] RpcMethods(Type type, string name)
    {
        string key = type.FullName + ":" + name;
        MethodInfo[] found;
        if (rpcCache.TryGetValue(key, out found)) return found;
        var list = new List<MethodInfo>();
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == name && m.IsDefined(typeof(PunRPC), true)));
        return rpcCache[key] = list.ToArray();
    }

    // The arguments as the method takes them: one for one; all of them to a single object[]
    // parameter; a trailing PhotonMessageInfo parameter gets the info. Null when they do not fit.
    static object[] Bind(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
    {
        int n = ps.Length;
        bool withInfo = n > 0 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo);
        int plain = withInfo ? n - 1 : n;
        object[] values = Fits(ps, args, plain) ? args
            : plain == 1 && ps[0].ParameterType == typeof(object[]) ? new object[] { args } : null;
        if (values == null) return null;
        var all = new object[n];
        Array.Copy(values, all, plain);
        if (withInfo) all[plain] = info;
        return all;
    }

    static bool Fits(ParameterInfo[] ps, object[] args, int count)
    {
        if (args.Length != count) return false;
        for (int i = 0; i < count; i++)
        {
            Type t = ps[i].ParameterType;
            if (args[i] == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }
}
