// Stand-in for the game's network: ZNet, its peers, RPCs and packages. Plain, not the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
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

public class ZRpc
{
    private readonly Dictionary<string, Action<ZRpc, ZPackage>> m_functions = new Dictionary<string, Action<ZRpc, ZPackage>>();

    public void Register<T>(string name, Action<ZRpc, T> handler) where T : ZPackage =>
        m_functions[name] = (rpc, pkg) => handler(rpc, (T)pkg);

    public void Invoke(string method, params object[] parameters) { }
}

public class ZNet : MonoBehaviour
{
    public static ZNet? instance;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public bool m_isServer;

    public bool IsServer() => m_isServer;

    public List<ZNetPeer> GetPeers() => m_peers;

    public ZNetPeer? GetPeer(ZRpc rpc) => m_peers.Find(peer => peer.m_rpc == rpc);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer) => m_peers.Add(peer);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg) { }
}
