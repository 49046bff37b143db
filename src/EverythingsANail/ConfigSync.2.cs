using System;
using System.IO;
using BepInEx.Logging;
using UnityEngine;
using static EverythingsANail.Plugin;

namespace EverythingsANail;

// Hands the server's tool rules to each client, so that what the server allows is what every player's menu offers.
// Every connection registers the receiving call; the server sends its rules once a peer has sent its info, and
// again to every peer whenever one of its own settings changes. A client that can't read the package keeps its
// local settings and logs a warning.
internal static class ConfigSync
{
  private const string RpcName = "ralletro.EverythingsANail.Rules";
  /// <summary>
  /// A mismatch makes the client keep its local rules rather than misread the fields that follow.
  /// </summary>
  private const int Format = 1; // Bump when the package layout changes; both sides need to run the same mod.

  private static ManualLogSource s_log;
  private static Rules s_remote;
  /// <summary>
  /// Compared by reference with ZNet.instance, so rules from a previous world are never applied to
  /// the next one.
  /// </summary>
  private static ZNet s_remoteNet; // Marks rules as not ours once the client leaves that world.

  public static void Init(ManualLogSource log)
  {
    s_log = log;
  }

  // The rules the server sent for this world, or null if it hasn't sent any yet (then Settings.Active is local).
  public static Rules Remote => s_remote != null && ZNet.instance != null && s_remoteNet == ZNet.instance ? s_remote : null;

  private static bool IsServer => ZNet.instance != null && ZNet.instance.IsServer();

  public static void OnNewConnection(ZNetPeer peer)
  {
    // Registered on both sides; OnReceive itself ignores the call on a server.
    peer.m_rpc.Register<ZPackage>(RpcName, OnReceive);
  }

  public static void OnPeerInfo(ZNetPeer peer)
  {
    if (!IsServer || peer == null) return;
    SendTo(peer);
  }

  public static void Broadcast()
  {
    if (!IsServer) return;
    foreach (var peer in ZNet.instance.GetPeers()) SendTo(peer);
  }

  private static void SendTo(ZNetPeer peer)
  {
    if (peer?.m_rpc == null) return;
    // Always the server's local rules, never Remote, so a server never forwards rules it was sent.
    peer.m_rpc.Invoke(RpcName, Write(Settings.Local));
  }

  public static ZPackage Write(Rules rules)
  {
    var pkg = new ZPackage();
    pkg.Write(Format);
    // Sent as the raw flags value; bits the receiver doesn't define survive the round trip
    // unchanged.
    pkg.Write((int)rules.Categories);
    pkg.Write(Rules.FormatList(rules.OnlyAllow));
    pkg.Write(Rules.FormatList(rules.Exclude));
    return pkg;
  }

  public static Rules TryRead(ZPackage pkg, out string problem)
  {
    problem = null;
    try
    {
      var format = pkg.ReadInt();
      if (format != Format)
      {
        problem = $"Server sent tool rules in format {format}, expected {Format}; update the mod on both sides";
        return null;
      }
      // Fields are read in the same order Write packs them: format, categories, only allow,
      // exclude.
      return new Rules
      {
        Categories = (ToolCategories)pkg.ReadInt(),
        OnlyAllow = Rules.ParseList(pkg.ReadString()),
        Exclude = Rules.ParseList(pkg.ReadString()),
      };
    }
    catch (Exception e) when (e is EndOfStreamException or IOException)
    {
      problem = "Server sent tool rules that couldn't be read (" + e.Message + ")";
      return null;
    }
  }

  private static void OnReceive(ZRpc rpc, ZPackage pkg)
  {
    // A server keeps its own rules even if a peer sends a package.
    if (ZNet.instance == null || IsServer) return;
    var rules = TryRead(pkg, out var problem);
    if (rules == null) { s_log.LogWarning($"{problem}. Using local rules."); return; }

    s_remote = rules;
    s_remoteNet = ZNet.instance;
    s_log.LogInfo($"Using the server's tool rules: categories {s_remote.Categories}, " +
      $"only allow [{Rules.FormatList(s_remote.OnlyAllow)}], exclude [{Rules.FormatList(s_remote.Exclude)}]");
    // Raised after s_remote is set, so listeners reading Settings.Active see the server's rules.
    Settings.NotifyRulesChanged();
  }
}
