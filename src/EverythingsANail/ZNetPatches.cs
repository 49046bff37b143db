/*
 * Connects ConfigSync and Commands to the game's network and terminal startup.
 */
using HarmonyLib;

namespace EverythingsANail
{
    /// <summary>Registers the rules RPC on every connected peer, whichever side accepted.</summary>
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
    internal static class NewConnectionPatch
    {
        /// <summary>
        /// Runs on both sides, so either end can receive the rules package.
        /// </summary>
        private static void Postfix(ZNetPeer peer) => ConfigSync.OnNewConnection(peer);
    }

    /// <summary>Replies once the client has introduced itself.</summary>
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
    internal static class PeerInfoPatch
    {
        /// <summary>
        /// GetPeer's result is passed on as it is, and OnPeerInfo checks it for null.
        /// </summary>
        private static void Postfix(ZNet __instance, ZRpc rpc) => ConfigSync.OnPeerInfo(__instance.GetPeer(rpc));
    }

    /// <summary>The debug commands, registered alongside the vanilla ones.</summary>
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
    internal static class InitTerminalPatch
    {
        private static void Postfix() => Commands.Register();
    }
}
