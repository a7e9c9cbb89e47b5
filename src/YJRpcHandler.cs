/*
 * Frames outgoing RPC calls as a length header plus a JSON array [rpcId, args] sent over TCP, and
 * decodes incoming JSON arrays [rpcId, params, serverSec, serverMilliSec]. Incoming calls first
 * pass the server time to OnUpdateServerTime, then dispatch the params to the handler that
 * subclasses return for that id from GetRpcHandler.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;


public abstract class YJRpcHandler
{
    // key is int, rpc type
    // value is Action<args>, which is a rpc handler function.
    public abstract Action<List<object>> GetRpcHandler(int rpcId);
    /// <summary>
    /// Called on each incoming call with the server's second and millisecond time, before the
    /// handler runs.
    /// </summary>
    public abstract void OnUpdateServerTime(int serverSec, int severMilliSec);

    public virtual void OnNetError(YJNetError errorCode)
    {
        Debug.LogError("on net error:" + errorCode);
    }

    public virtual void Call(int rpcId, params object[] args)
    {
        // A null args array still serializes as an empty JSON array, keeping the two-element
        // shape.
        if (args == null)
        {
            args = new object[] { };
        }

        object json = new List<object>()
        {
            rpcId,
            args
        };

        string str = Json.Serialize(json);
        byte[] content = YJStringHelper.StringToBytes(str);

        // The header carries the byte count of the UTF-8 content, which the receiver reads.
        byte[] head = YJStringHelper.IntToBytes(content.Length);
        // The final frame is the header bytes followed directly by the content bytes.
        byte[] output = YJStringHelper.ConcatByteArray(head, content);

        YJNetManager.Instance.SendTcp(output);
    }

    public virtual void OnCall(byte[] content)
    {
        // The whole buffer is decoded, so it must already be stripped of the length header.
        string str = YJStringHelper.BytesToString(content, 0, content.Length);
        List<object> json = (List<object>)Json.Deserialize(str);
        // Convert accepts whatever numeric box the parser produced for the id.
        int rpcId = Convert.ToInt32(json[0]);
        List<object> param = (List<object>)json[1];
        // A boxed value can only be unboxed to its exact type, so the long cast comes first; this
        // requires the parser to produce long for integer times.
        int serverSec = (int) (long)json[2];
        int serverMilSec = (int) (long)json[3];

        // Server time is updated even when no handler exists for the id.
        OnUpdateServerTime(serverSec, serverMilSec);
        Action<List<object>> handle = GetRpcHandler(rpcId);
        if (handle == null)
        {
            Debug.LogError("bad handler of rpcId:" + rpcId);
            return;
        }

        // A throwing handler is logged instead of propagating to whoever passed in the received
        // bytes.
        try
        {
            handle(param);
        } catch (Exception e)
        {
            Debug.LogError("rpc error:" + rpcId + "," + e);
        }
    }
}
