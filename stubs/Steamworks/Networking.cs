// Stand-in for Steamworks.NET and the Steam client on ONE machine (see README.md, "Stand-ins (stubs/)"): not Valve's code.
// This file: P2P packets (SteamNetworking). Each process binds a UDP socket on 127.0.0.1 at Init and
// records its port in <shared>/users/<id>.json; a packet is one datagram: sender id (8 bytes),
// channel (4 bytes), then the data. Received packets wait in order until they are read.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Steamworks
{
    public enum EP2PSend
    {
        k_EP2PSendUnreliableNoDelay = 1,
        k_EP2PSendReliable = 2,
    }

    public struct P2PSessionRequest_t
    {
        public CSteamID m_steamIDRemote;
    }

    public struct P2PSessionConnectFail_t
    {
    }

    public static class SteamNetworking
    {
        private const int Header = 12;
        private const int MaxWaiting = 65536;

        private static Socket socket;
        private static readonly byte[] receiveBuffer = new byte[65536];
        private static readonly LinkedList<(ulong sender, int channel, byte[] data)> waiting = new LinkedList<(ulong, int, byte[])>();
        private static readonly HashSet<ulong> accepted = new HashSet<ulong>();
        private static readonly HashSet<ulong> requested = new HashSet<ulong>();
        private static readonly Dictionary<ulong, IPEndPoint> ports = new Dictionary<ulong, IPEndPoint>();

        internal static int Open()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            socket.Blocking = false;
            try
            {
                socket.ReceiveBufferSize = 4 * 1024 * 1024;
            }
            catch (SocketException) { }
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        /// <summary>Takes what arrived on the socket into the waiting list.</summary>
        internal static void Pump()
        {
            if (socket == null)
                return;
            while (true)
            {
                int length;
                try
                {
                    if (socket.Available <= 0)
                        break;
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    length = socket.ReceiveFrom(receiveBuffer, ref from);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset || e.SocketErrorCode == SocketError.MessageSize)
                {
                    continue;
                }
                catch (SocketException)
                {
                    break;
                }
                if (length < Header)
                    continue;
                ulong sender = BitConverter.ToUInt64(receiveBuffer, 0);
                int channel = BitConverter.ToInt32(receiveBuffer, 8);
                var data = new byte[length - Header];
                Buffer.BlockCopy(receiveBuffer, Header, data, 0, data.Length);
                waiting.AddLast((sender, channel, data));
                if (waiting.Count > MaxWaiting)
                    waiting.RemoveFirst();
                if (!accepted.Contains(sender) && requested.Add(sender))
                    Standin.Post(new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(sender) });
            }
        }

        private static IPEndPoint EndPointOf(ulong user)
        {
            if (ports.TryGetValue(user, out var endPoint))
                return endPoint;
            var record = Standin.User(user);
            if (record == null || record.Port <= 0)
                return null;
            endPoint = new IPEndPoint(IPAddress.Loopback, record.Port);
            ports[user] = endPoint;
            return endPoint;
        }

        /// <summary>
        /// The send type is ignored here. Every packet, reliable or not, is a single UDP datagram
        /// with no resending or ordering, unlike Steam's reliable sends.
        /// </summary>
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            // The most data one packet can carry here is 65507 - 12 = 65495 bytes, whatever the
            // send type. Steam limits unreliable packets to about 1200 bytes and allows reliable
            // ones up to 1 MB.
            if (socket == null || pubData == null || cubData > pubData.Length || cubData > 65507 - Header)
                return false;
            var endPoint = EndPointOf(steamIDRemote.m_SteamID);
            if (endPoint == null)
                return false;
            // Sending to a user accepts packets from that user, as with Steam.
            accepted.Add(steamIDRemote.m_SteamID);
            var datagram = new byte[Header + cubData];
            BitConverter.TryWriteBytes(new Span<byte>(datagram, 0, 8), Standin.MyId);
            BitConverter.TryWriteBytes(new Span<byte>(datagram, 8, 4), nChannel);
            Buffer.BlockCopy(pubData, 0, datagram, Header, (int)cubData);
            try
            {
                return socket.SendTo(datagram, endPoint) == datagram.Length;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static LinkedListNode<(ulong sender, int channel, byte[] data)> First(int channel)
        {
            for (var node = waiting.First; node != null; node = node.Next)
            {
                if (node.Value.channel == channel)
                    return node;
            }
            return null;
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            Pump();
            var node = First(nChannel);
            pcubMsgSize = node == null ? 0 : (uint)node.Value.data.Length;
            return node != null;
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            Pump();
            var node = First(nChannel);
            if (node == null || pubDest == null)
            {
                pcubMsgSize = 0;
                psteamIDRemote = new CSteamID(0);
                return false;
            }
            waiting.Remove(node);
            int count = (int)Math.Min(Math.Min(cubDest, (uint)pubDest.Length), (uint)node.Value.data.Length);
            Buffer.BlockCopy(node.Value.data, 0, pubDest, 0, count);
            pcubMsgSize = (uint)count;
            psteamIDRemote = new CSteamID(node.Value.sender);
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            accepted.Add(steamIDRemote.m_SteamID);
            requested.Remove(steamIDRemote.m_SteamID);
            return true;
        }
    }
}
