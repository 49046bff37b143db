// Stand-in for the game's network: ZNet over a TCP socket on 127.0.0.1, its peers, RPCs that send a
// frame with the method's name and a package's bytes, and ZPackage over a byte buffer. Frames that
// arrive are handled on the main thread, in the frame loop. Plain, not the game's protocol.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;

public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(Array.Empty<byte>()) { }

    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8);
    }

    public void Write(int data) => m_writer.Write(data);

    public void Write(string data) => m_writer.Write(data);

    // Reading past the end throws EndOfStreamException.
    public int ReadInt() => m_reader.ReadInt32();

    public string ReadString() => m_reader.ReadString();

    public byte[] GetArray() => m_stream.ToArray();
}

public class ZNetPeer
{
    public ZRpc? m_rpc;
}

// One end of a connection: registered methods are called with the packages that arrive for them.
public class ZRpc
{
    private readonly Stream m_stream;
    private readonly Dictionary<string, Action<ZRpc, ZPackage>> m_functions = new Dictionary<string, Action<ZRpc, ZPackage>>();

    public ZRpc(Stream stream) => m_stream = stream;

    public void Register<T>(string name, Action<ZRpc, T> handler) where T : ZPackage =>
        m_functions[name] = (rpc, pkg) => handler(rpc, (T)pkg);

    // Sends a frame: the method's name, then the length and bytes of the package.
    public void Invoke(string method, params object[] parameters)
    {
        byte[] data = parameters.Length > 0 && parameters[0] is ZPackage pkg ? pkg.GetArray() : Array.Empty<byte>();
        var frame = new MemoryStream();
        var writer = new BinaryWriter(frame, Encoding.UTF8);
        writer.Write(method);
        writer.Write(data.Length);
        writer.Write(data);
        lock (m_stream) m_stream.Write(frame.ToArray(), 0, (int)frame.Length);
    }

    // Reads frames until the connection closes, handing each to the main thread.
    internal void Receive(ConcurrentQueue<Action> mainThread)
    {
        var reader = new BinaryReader(m_stream, Encoding.UTF8);
        try
        {
            while (true)
            {
                string method = reader.ReadString();
                byte[] data = reader.ReadBytes(reader.ReadInt32());
                mainThread.Enqueue(() =>
                {
                    if (m_functions.TryGetValue(method, out Action<ZRpc, ZPackage> function)) function(this, new ZPackage(data));
                });
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException) { }
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet? instance;

    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private readonly ConcurrentQueue<Action> m_mainThread = new ConcurrentQueue<Action>();
    private readonly List<TcpClient> m_sockets = new List<TcpClient>();
    private TcpListener? m_listener;
    private bool m_isServer;

    // True on a client once the server has answered its peer info.
    public bool m_connected;

    private void Awake() => instance = this;

    public bool IsServer() => m_isServer;

    public List<ZNetPeer> GetPeers() => m_peers;

    public ZNetPeer? GetPeer(ZRpc rpc) => m_peers.Find(peer => peer.m_rpc == rpc);

    // Listens on 127.0.0.1:port; the port actually used is returned (0 picks a free one).
    public int StartServer(int port)
    {
        m_isServer = true;
        var listener = m_listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    m_mainThread.Enqueue(() => Accept(client, false));
                }
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    // Connects to a server on 127.0.0.1:port and introduces this client.
    public void Connect(int port)
    {
        var client = new TcpClient();
        client.Connect(IPAddress.Loopback, port);
        Accept(client, true);
    }

    private void Accept(TcpClient client, bool introduce)
    {
        m_sockets.Add(client);
        var peer = new ZNetPeer { m_rpc = new ZRpc(client.GetStream()) };
        m_peers.Add(peer);
        OnNewConnection(peer);
        new Thread(() => peer.m_rpc.Receive(m_mainThread)) { IsBackground = true }.Start();
        if (introduce) peer.m_rpc.Invoke("PeerInfo", new ZPackage());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer) => peer.m_rpc!.Register<ZPackage>("PeerInfo", RPC_PeerInfo);

    // On the server: a client introduced itself, and is answered. On a client: the answer.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        if (m_isServer) rpc.Invoke("PeerInfo", new ZPackage());
        else m_connected = true;
    }

    private void Update()
    {
        while (m_mainThread.TryDequeue(out Action action)) action();
    }

    private void OnDestroy()
    {
        m_listener?.Stop();
        foreach (TcpClient socket in m_sockets) socket.Close();
        if (instance == this) instance = null;
    }
}
