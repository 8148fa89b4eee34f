// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon) and its cloud:
// rooms live in this process and are shared by the worlds; a message for another client waits in its world's inbox.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    /// <summary>
    /// Player has no members here, while PUN's Player carries values such as NickName and
    /// ActorNumber.
    /// </summary>
    public class Player { }

    public class Room
    {
        public string Name;
        public Hashtable CustomProperties = new();
        public List<World> members = new();
        internal List<System.Action> cache = new();

        /// <summary>
        /// Applies at once to the shared Room and returns nothing; in PUN this returns a bool and
        /// the change goes through the server.
        /// </summary>
        public void SetCustomProperties(Hashtable properties)
        {
            foreach (var p in properties) CustomProperties[p.Key] = p.Value;
        }
    }
}

namespace Photon.Pun
{
    /// <summary>
    /// Only two targets here; PUN's RpcTarget also has MasterClient and buffered targets.
    /// </summary>
    public enum RpcTarget { All, Others }

    public class PunRPC : System.Attribute { }

    public static class PhotonNetwork
    {
        public static Dictionary<string, Room> rooms = new();
        static int lastViewID;
        static World Here => World.Current;

        public static bool InRoom => Here.room != null;
        public static Room CurrentRoom => Here.room;
        public static Player[] PlayerList => Here.room.members.Select(m => new Player()).ToArray();
        /// <summary>
        /// Returns nothing, unlike PUN's bool, and only queues OnConnectedToMaster in this world's
        /// inbox.
        /// </summary>
        public static void ConnectUsingSettings() => Callback("OnConnectedToMaster");
        public static void JoinLobby() => Callback("OnJoinedLobby");
        public static void LoadLevel(string levelName) => Here.level = levelName;

        public static void CreateRoom(string roomName)
        {
            if (roomName == "") roomName = System.Guid.NewGuid().ToString();
            // A duplicate name here, like an unknown room in JoinRoom, only writes to standard
            // error. PUN would call OnCreateRoomFailed or OnJoinRoomFailed, callbacks that this
            // MonoBehaviourPunCallbacks lacks.
            if (rooms.ContainsKey(roomName)) {
                System.Console.Error.WriteLine($"CreateRoom failed: a room named \"{roomName}\" already exists");
                return;
            }
            Enter(rooms[roomName] = new Room { Name = roomName });
        }

        public static void JoinRoom(string roomName)
        {
            if (!rooms.TryGetValue(roomName, out var room)) {
                System.Console.Error.WriteLine(roomName == "" ? "JoinRoom failed: a room name is required" : $"JoinRoom failed: no room \"{roomName}\"");
                return;
            }
            Enter(room);
        }

        static void Enter(Room room)
        {
            Here.room = room;
            room.members.Add(Here);
            Callback("OnJoinedRoom");
            Here.inbox.AddRange(room.cache);
        }

        static void Callback(string name)
        {
            var world = Here;
            world.inbox.Add(() => {
                foreach (var b in world.Behaviours().OfType<MonoBehaviourPunCallbacks>()) World.Call(b, name);
            });
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            int id = ++lastViewID;
            System.Action copy = () => Spawn(prefabName, position, rotation, id, false);
            Here.room.cache.Add(copy);
            ToOthers(copy);
            return Spawn(prefabName, position, rotation, id, true);
        }

        static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int id, bool mine)
        {
            var made = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabName), position, rotation);
            var view = made.GetComponent<PhotonView>();
            view.ViewID = id;
            view.IsMine = mine;
            return made;
        }

        internal static void ToOthers(System.Action message)
        {
            foreach (var m in Here.room.members) if (m != Here) m.inbox.Add(message);
        }

        static IEnumerable<PhotonView> Views() => Here.objects.Select(o => o.GetComponent<PhotonView>()).Where(v => v != null);
        internal static PhotonView View(int id) => Views().FirstOrDefault(v => v.ViewID == id);

        // A frame's network step: this client's views send their transforms and synchronized
        // parameters to their copies, then the messages that were waiting run, up to a LoadLevel.
        internal static void Step()
        {
            var world = Here;
            foreach (var view in Views().Where(v => v.IsMine).ToList()) {
                int id = view.ViewID;
                var position = view.transform.position;
                var angles = view.transform.eulerAngles;
                var animator = view.GetComponent<Animator>();
                var values = view.GetComponent<PhotonAnimatorView>().synced.Where(animator.values.ContainsKey).ToDictionary(n => n, n => animator.values[n]);
                ToOthers(() => {
                    var copy = View(id);
                    if (copy == null) return;
                    copy.transform.position = position;
                    copy.transform.eulerAngles = angles;
                    foreach (var v in values) copy.GetComponent<Animator>().values[v.Key] = v.Value;
                });
            }
            for (int n = world.inbox.Count; n > 0 && world.level == null; n--) {
                var message = world.inbox[0];
                world.inbox.RemoveAt(0);
                message();
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public bool IsMine;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.All) Run(this, methodName, parameters);
            int id = ViewID;
            PhotonNetwork.ToOthers(() => {
                var view = PhotonNetwork.View(id);
                if (view != null) Run(view, methodName, parameters);
            });
        }

        static void Run(PhotonView view, string methodName, object[] parameters)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var target = view.gameObject.GetComponents<MonoBehaviour>().FirstOrDefault(b => b.GetType().GetMethod(methodName, flags)?.IsDefined(typeof(PunRPC)) == true);
            if (target == null) System.Console.Error.WriteLine($"RPC method '{methodName}' not found on object with PhotonView {view.ViewID}. Implement as non-static. Apply [PunRPC].");
            else World.Call(target, methodName, parameters);
        }
    }

    public class PhotonAnimatorView : MonoBehaviour
    {
        public enum ParameterType { Float, Bool }
        public enum SynchronizeType { Continuous }
        internal List<string> synced = new();

        /// <summary>
        /// The parameter and synchronize types are ignored here; PUN keeps both per parameter.
        /// </summary>
        public void SetParameterSynchronized(string name, ParameterType type, SynchronizeType synchronizeType) => synced.Add(name);
    }
}
