/*
 * Holds one TCP connection to the game server, opened by the first SendTcp, and a background
 * thread that reads length-prefixed frames and queues them for Update to hand over on the main
 * thread. SendTcp writes data as given, so callers frame it themselves. Connect and send failures
 * are reported straight away and a dropped connection through the queue, and Close clears the
 * connection so the next send connects again.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// TCP connection to the game server at host:port. Received frames (a 4-byte length header, then the
/// content) are handed to the registered handler's OnCall on the main thread, failures to its OnNetError.
/// </summary>
public class YJNetManager : YJManager
{
    private static YJNetManager instance;

    public static YJNetManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = CreateResident<YJNetManager>("_YJNetManager");
            }
            return instance;
        }
    }

    public string host = "127.0.0.1";
    public int port = 18083;

    public YJRpcHandler RpcHandler { get; set; }

    private TcpClient client;
    private NetworkStream stream;
    private Queue<Action> mainThreadQueue = new Queue<Action>();

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    /// <summary>
    /// Connects on first use; a failed connect or send closes the connection and reports the error.
    /// </summary>
    public void SendTcp(byte[] data)
    {
        if (client == null)
        {
            try
            {
                client = new TcpClient();
                client.Connect(host, port);
                stream = client.GetStream();
                // The stream is passed to the thread so that, when the thread ends, it can tell
                // whether its connection is still the current one.
                new Thread(Receive) { IsBackground = true }.Start(stream);
            }
            catch (Exception e)
            {
                Debug.LogWarning("connect failed:" + e.Message);
                Close();
                OnError(YJNetError.ConnectFailed);
                return;
            }
        }

        try
        {
            stream.Write(data, 0, data.Length);
        }
        catch (Exception e)
        {
            Debug.LogWarning("send failed:" + e.Message);
            Close();
            OnError(YJNetError.SendFailed);
        }
    }

    private void Receive(object state)
    {
        NetworkStream s = (NetworkStream)state;
        try
        {
            byte[] head = new byte[4];
            while (ReadAll(s, head))
            {
                // The header is read little-endian: bytes 3, 0, 0, 0 announce a 3-byte body, and a
                // zero length gives an empty frame without reading.
                byte[] content = new byte[YJStringHelper.BytesToInt(head, 0)];
                if (!ReadAll(s, content))
                {
                    break;
                }
                Post(() => { if (RpcHandler != null) RpcHandler.OnCall(content); });
            }
        }
        catch (Exception)
        {
        }
        // Reached when the peer closes, a read fails or Close has shut the client; after Close,
        // stream no longer equals s, so no second error is reported and a newer connection is left
        // open.
        Post(() =>
        {
            if (stream == s)
            {
                Close();
                OnError(YJNetError.Disconnected);
            }
        });
    }

    private static bool ReadAll(NetworkStream s, byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            // Read may return fewer bytes than asked, hence the loop; 0 means the peer closed the
            // connection.
            int n = s.Read(buffer, read, buffer.Length - read);
            if (n <= 0)
            {
                return false;
            }
            read += n;
        }
        return true;
    }

    private void Post(Action action)
    {
        lock (mainThreadQueue)
        {
            mainThreadQueue.Enqueue(action);
        }
    }

    private void Update()
    {
        while (true)
        {
            Action action;
            lock (mainThreadQueue)
            {
                // The lock is released before the action runs, so an action that calls Post cannot
                // block on it.
                if (mainThreadQueue.Count == 0)
                {
                    return;
                }
                action = mainThreadQueue.Dequeue();
            }
            action();
        }
    }

    private void OnError(YJNetError error)
    {
        if (RpcHandler != null)
        {
            RpcHandler.OnNetError(error);
        }
    }

    public void Close()
    {
        if (client != null)
        {
            client.Close();
        }
        client = null;
        stream = null;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Close();
    }
}
