/*
 * Moves tool rules from server to clients over a single RPC. Every peer registers the handler when
 * it connects. The server sends its own local rules to each client once that client's peer info
 * arrives, and to all peers again on Broadcast. A client decodes the package, stores the result
 * together with the ZNet instance it arrived under, and then signals that the rules changed.
 * Remote reports those rules only while that same ZNet instance is live, so rules from an earlier
 * session stop applying once a new session starts.
 */
using BepInEx.Logging;

namespace EverythingsANail
{
    /// <summary>
    /// Sends the server's tool rules to each connecting client, so the server decides which items
    /// count as tools for everyone on it.
    ///
    /// Without this mod on the server there is nothing to send, and the client uses its own config.
    /// </summary>
    internal static class ConfigSync
    {
        /// <summary>
        /// Both sides must use this same name for the RPC to be matched.
        /// </summary>
        private const string RpcName = "ralletro.EverythingsANail.Rules";
        /// <summary>
        /// Written first in every package, and a client rejects any package whose first int
        /// differs.
        /// </summary>
        private const int Format = 1;

        private static ManualLogSource? s_log;
        private static Rules? s_remote;
        /// <summary>
        /// Tags the stored rules with their session, as Remote checks.
        /// </summary>
        private static ZNet? s_remoteNet;

        public static void Init(ManualLogSource log) => s_log = log;

        /// <summary>The rules the server sent, or null when none arrived or this client is the server.</summary>
        public static Rules? Remote => s_remote != null && ZNet.instance != null && s_remoteNet == ZNet.instance ? s_remote : null;

        private static bool IsServer => ZNet.instance != null && ZNet.instance.IsServer();

        /// <summary>Registered on every peer that connects, server and client alike.</summary>
        public static void OnNewConnection(ZNetPeer peer) => peer.m_rpc.Register<ZPackage>(RpcName, OnReceive);

        /// <summary>The client has introduced itself, so the reply is worth sending.</summary>
        public static void OnPeerInfo(ZNetPeer? peer)
        {
            // Only the server replies. On a client this runs for the connection to the server and
            // does nothing.
            if (IsServer && peer != null) SendTo(peer);
        }

        /// <summary>Re-sends after a change of rules, so connected clients pick it up.</summary>
        public static void Broadcast()
        {
            if (!IsServer) return;
            // Every peer receives the same encoding of the server's local rules.
            foreach (ZNetPeer peer in ZNet.instance!.GetPeers()) SendTo(peer);
        }

        private static void SendTo(ZNetPeer peer)
        {
            if (peer.m_rpc == null) return;
            peer.m_rpc.Invoke(RpcName, Write(Settings.Local));
        }

        public static ZPackage Write(Rules rules)
        {
            ZPackage pkg = new ZPackage();
            // The field order here must match TryRead: the format, then categories as an int, then
            // the two lists as comma-separated text.
            pkg.Write(Format);
            pkg.Write((int)rules.Categories);
            pkg.Write(Rules.FormatList(rules.OnlyAllow));
            pkg.Write(Rules.FormatList(rules.Exclude));
            return pkg;
        }

        /// <summary>Null when the package isn't in a format this version understands.</summary>
        public static Rules? TryRead(ZPackage pkg, out string? problem)
        {
            problem = null;
            try
            {
                // A package written in any other format stops here with a message naming both
                // numbers, and no further fields are read.
                int format = pkg.ReadInt();
                if (format != Format)
                {
                    problem = $"Server sent tool rules in format {format}, expected {Format}; update the mod on both sides";
                    return null;
                }
                return new Rules
                {
                    Categories = (ToolCategories)pkg.ReadInt(),
                    OnlyAllow = Rules.ParseList(pkg.ReadString()),
                    Exclude = Rules.ParseList(pkg.ReadString()),
                };
            }
            catch (System.IO.IOException e)
            {
                problem = "Server sent tool rules that couldn't be read (" + e.Message + ")";
                return null;
            }
        }

        private static void OnReceive(ZRpc rpc, ZPackage pkg)
        {
            // The server ignores incoming packages, so a peer can never replace its rules.
            if (ZNet.instance == null || IsServer) return;

            Rules? rules = TryRead(pkg, out string? problem);
            if (rules == null)
            {
                // A failed read leaves any rules received earlier in place.
                s_log!.LogWarning(problem + ". Using local rules.");
                return;
            }

            s_remote = rules;
            s_remoteNet = ZNet.instance;
            s_log!.LogInfo("Using the server's tool rules: categories " + s_remote.Categories
                           + ", only allow [" + Rules.FormatList(s_remote.OnlyAllow) + "], exclude ["
                           + Rules.FormatList(s_remote.Exclude) + "]");
            // Signals that the active rules changed, so subscribers can react to the server's
            // rules.
            Settings.NotifyRulesChanged();
        }
    }
}
