// Stand-in for Photon PUN, the client library, and its game server: one local room. Setting room or
// player properties merges them and calls every registered target, as the server would; events reach
// the local client when it is a receiver and are kept in LocalServer.Sent for the remote players.
// LocalServer holds the host entries: what the server and the other clients do to this client.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }

    public class EventData
    {
        public byte Code { get; set; }
        public object CustomData { get; set; }
        public int Sender { get; set; }
    }

    /// <summary>
    /// Every event of the local room arrives, in order.
    /// </summary>
    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }
}

namespace Photon.Realtime
{
    public class Player
    {
        public Player(int actorNumber, string nickName, string userId = null)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
            UserId = userId;
        }

        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public string UserId { get; set; }
        public Hashtable CustomProperties { get; } = new();

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var pair in propertiesToSet) CustomProperties[pair.Key] = pair.Value;
            if (Pun.PhotonNetwork.InRoom)
                Pun.LocalServer.Each<IInRoomCallbacks>(target => target.OnPlayerPropertiesUpdate(this, propertiesToSet));
            return true;
        }
    }

    public class Room
    {
        internal readonly List<Player> players = new();

        internal Room(string name) { Name = name; }

        public string Name { get; }
        public Hashtable CustomProperties { get; } = new();

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var pair in propertiesToSet) CustomProperties[pair.Key] = pair.Value;
            Pun.LocalServer.Each<IInRoomCallbacks>(target => target.OnRoomPropertiesUpdate(propertiesToSet));
            return true;
        }
    }

    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers { get; set; }
        public int[] TargetActors { get; set; }
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public interface IMatchmakingCallbacks
    {
        void OnJoinedRoom();
        void OnLeftRoom();
    }
}

namespace Photon.Pun
{
    using Player = Photon.Realtime.Player;

    public static class PhotonNetwork
    {
        internal static readonly List<object> Targets = new();

        public static Player LocalPlayer { get; } = new Player(0, "Local Player", "local-user");
        public static Room CurrentRoom { get; internal set; }
        public static bool InRoom => CurrentRoom != null;
        public static Player MasterClient { get; internal set; }
        public static bool IsMasterClient => InRoom && MasterClient == LocalPlayer;
        public static Player[] PlayerList => CurrentRoom?.players.OrderBy(player => player.ActorNumber).ToArray() ?? Array.Empty<Player>();

        public static void AddCallbackTarget(object target) => Targets.Add(target);
        public static void RemoveCallbackTarget(object target) => Targets.Remove(target);

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            var receivers = raiseEventOptions.TargetActors ?? (raiseEventOptions.Receivers switch
            {
                ReceiverGroup.Others => PlayerList.Where(player => player != LocalPlayer),
                ReceiverGroup.MasterClient => new[] { MasterClient },
                _ => PlayerList,
            }).Select(player => player.ActorNumber).ToArray();
            foreach (var actorNumber in receivers)
            {
                var photonEvent = new EventData { Code = eventCode, CustomData = eventContent, Sender = LocalPlayer.ActorNumber };
                if (actorNumber == LocalPlayer.ActorNumber) LocalServer.Each<IOnEventCallback>(target => target.OnEvent(photonEvent));
                else LocalServer.Sent.Add((actorNumber, photonEvent));
            }
            return true;
        }

        public static void Destroy(GameObject targetGo) => Object.Destroy(targetGo);
    }

    /// <summary>
    /// A networked object's view: it is mine when the local player owns it, or, for a room object
    /// with no owner, when the local player is the master client.
    /// </summary>
    public class PhotonView : MonoBehaviour
    {
        public Player Owner { get; set; }
        public bool IsMine => Owner == null ? PhotonNetwork.IsMasterClient : Owner == PhotonNetwork.LocalPlayer;
    }

    /// <summary>
    /// Stand-in only: the server and the other clients, driven by the host.
    /// </summary>
    public static class LocalServer
    {
        /// <summary>
        /// Events raised for remote players: the receiving actor number and the event.
        /// </summary>
        public static readonly List<(int ActorNumber, EventData Event)> Sent = new();

        /// <summary>
        /// Joins a new room: as its host when host is null, else as a client of that host.
        /// </summary>
        public static void JoinRoom(string name, Player host = null, Hashtable roomProperties = null)
        {
            var room = new Room(name);
            foreach (var pair in roomProperties ?? new Hashtable()) room.CustomProperties[pair.Key] = pair.Value;
            if (host != null) room.players.Add(host);
            PhotonNetwork.LocalPlayer.ActorNumber = (host?.ActorNumber ?? 0) + 1;
            room.players.Add(PhotonNetwork.LocalPlayer);
            PhotonNetwork.CurrentRoom = room;
            PhotonNetwork.MasterClient = host ?? PhotonNetwork.LocalPlayer;
            Each<IMatchmakingCallbacks>(target => target.OnJoinedRoom());
        }

        public static void LeaveRoom()
        {
            PhotonNetwork.CurrentRoom = null;
            PhotonNetwork.MasterClient = null;
            Each<IMatchmakingCallbacks>(target => target.OnLeftRoom());
        }

        public static void PlayerEnters(Player player)
        {
            PhotonNetwork.CurrentRoom.players.Add(player);
            Each<IInRoomCallbacks>(target => target.OnPlayerEnteredRoom(player));
        }

        public static void PlayerLeaves(Player player)
        {
            PhotonNetwork.CurrentRoom.players.Remove(player);
            Each<IInRoomCallbacks>(target => target.OnPlayerLeftRoom(player));
        }

        public static void SwitchMasterClient(Player newMasterClient)
        {
            PhotonNetwork.MasterClient = newMasterClient;
            Each<IInRoomCallbacks>(target => target.OnMasterClientSwitched(newMasterClient));
        }

        /// <summary>
        /// An event raised by a remote actor arrives.
        /// </summary>
        public static void Receive(int senderActorNumber, byte eventCode, object eventContent) =>
            Each<IOnEventCallback>(target => target.OnEvent(new EventData { Code = eventCode, CustomData = eventContent, Sender = senderActorNumber }));

        internal static void Each<T>(Action<T> call)
        {
            foreach (var target in PhotonNetwork.Targets.OfType<T>().ToList()) call(target);
        }
    }
}
