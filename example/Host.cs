// The host: what the Unity editor and player do for this game, for two players in one process.
// It makes the assets and scenes, runs the frames and reads the typed commands (see README.md).
using System;
using System.Linq;
using Cinemachine;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// Prefab names in the order Game loads them into SpawnPlayers.prefabs, so indexes match;
    /// themes follows the same order.
    /// </summary>
    static readonly string[] fighters = { "brandy", "diego", "felipe" };
    static readonly AudioClip[] sounds = Clips("punch", "hpunch", "kick", "guard");
    static readonly AudioClip[] themes = Clips("brandyTheme", "diegoTheme", "felipeTheme");
    /// <summary>
    /// One World per player: "1 …" picks worlds[0] and "2 …" picks worlds[1]. Both start with level
    /// Lobby, which their first Frame loads.
    /// </summary>
    readonly World[] worlds = { new World { name = "1", level = "Lobby" }, new World { name = "2", level = "Lobby" } };

    /// <summary>
    /// Runs on first use of Host, before any Frame sets World.Current, so each Object made here or
    /// by the static initializers lands in Resources.assets, loadable by name.
    /// </summary>
    static Host()
    {
        // Prefabs before sprites: Resources.Load without a type takes the first asset of that name.
        foreach (var name in fighters) Fighter(name);
        foreach (var name in new[] { "brandy", "diesex", "felipe" }) new Sprite { name = name };
        // Frame clears the world's objects and sets World.Current before running a builder, so
        // what the builder makes belongs to that world.
        World.scenes["Lobby"] = Lobby;
        World.scenes["Game"] = Game;
        World.scenes["Winscreen"] = () => new GameObject("Winscreen", typeof(Winscreen));
    }

    /// <summary>
    /// Rooms are static and outlive a Host, so each new host, as in each test, starts with none;
    /// otherwise a second "arena" would be a duplicate.
    /// </summary>
    public Host() => PhotonNetwork.rooms.Clear();

    static AudioClip[] Clips(params string[] names) => names.Select(n => new AudioClip { name = n }).ToArray();

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name, components);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// Builds a fighter prefab outside any world; spawned fighters are Clones of it and share its
    /// public field values, such as the clips dictionary.
    /// </summary>
    static void Fighter(string name)
    {
        var fighter = new GameObject(name, typeof(CharacterController), typeof(Animator), typeof(PhotonView), typeof(PhotonAnimatorView), typeof(AudioSource), typeof(PlayerController));
        var controller = fighter.GetComponent<PlayerController>();
        controller.Speed = 5;
        controller.sounds = sounds;
        var clips = fighter.GetComponent<Animator>().clips;
        // Animator.SetTrigger fires these five events one per frame on each MonoBehaviour of the
        // fighter; "Hit 2" becomes Hit(2), so Punch, HPunch and Kick pass 0, 1 and 2.
        foreach (var (trigger, hit) in new[] { ("Punch", 0), ("HPunch", 1), ("Kick", 2) })
            clips[trigger] = new[] { "onAnimation", "beginAnimation", "Hit " + hit, "endAnimation", "offAnimation" };
        // Offsets from the root; this Transform ignores facing, so the strike points stay at +z.
        Child(fighter, "FollowTarget").transform.localPosition = new Vector3(0, 1.5f, 0);
        Child(fighter, "PunchPosition").transform.localPosition = new Vector3(0, 1.5f, 0.5f);
        Child(fighter, "HPunchPosition").transform.localPosition = new Vector3(0, 1.6f, 0.6f);
        Child(fighter, "KickPosition").transform.localPosition = new Vector3(0, 0.5f, 0.7f);
    }

    static void Lobby()
    {
        var loading = new GameObject("LoadingScreen");
        var lobby = new GameObject("LobbyScreen");
        var createInput = Child(lobby, "CreateInput", typeof(TMP_InputField));
        var joinInput = Child(lobby, "JoinInput", typeof(TMP_InputField));
        var selection = new GameObject("CharacterSelectionScreen");
        foreach (var name in new[] { "ImageBrandy", "ImageDiego", "ImageFelipe" }) Child(selection, name, typeof(Image));
        var connect = new GameObject("ConnectToServer", typeof(ConnectToServer));
        var rooms = new GameObject("CreateAndJoinRooms", typeof(CreateAndJoinRooms));
        // Inactive, so Behaviours() skips it: no Start, Update or click reaches it until it is
        // activated.
        rooms.SetActive(false);
        var connectScript = connect.GetComponent<ConnectToServer>();
        connectScript.LoadingScreen = loading;
        connectScript.LobbyScreen = lobby;
        connectScript.CharacterSelectionScreen = selection;
        connectScript.ConnectToServerScript = connect;
        connectScript.CreateAndJoinRoomsScript = rooms;
        var roomsScript = rooms.GetComponent<CreateAndJoinRooms>();
        roomsScript.createInput = createInput.GetComponent<TMP_InputField>();
        roomsScript.joinInput = joinInput.GetComponent<TMP_InputField>();
        roomsScript.CharacterSelectionScreen = selection;
    }

    static void Game()
    {
        var camera = new GameObject("VirtualCamera", typeof(CinemachineVirtualCamera), typeof(AudioSource));
        var canvas = Child(camera, "Canvas");
        Child(canvas, "HealthBarPlayer", typeof(Slider));
        Child(canvas, "HealthBarOpponent", typeof(Slider));
        var spawn = new GameObject("SpawnPlayers", typeof(SpawnPlayers)).GetComponent<SpawnPlayers>();
        spawn.prefabs = fighters.Select(Resources.Load<GameObject>).ToArray();
        spawn.clip = themes;
        spawn.virtualCamera = camera.GetComponent<CinemachineVirtualCamera>();
        var particle = new GameObject("CircleParticle", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        // main and startLifetime are plain struct fields here, so this chain writes into the
        // component, not a copy.
        particle.GetComponent<ParticleSystem>().main.startLifetime.constant = 0.5f;
        particle.GetComponent<ParticleSystemRenderer>().material = new Material();
    }

    // One command; what `show` prints is returned.
    public string Run(string line)
    {
        if (line == "") return "";
        // At most four parts, so the text of "type" may hold spaces: "1 type CreateInput my arena"
        // sets "my arena".
        var word = line.Split(' ', 4);
        if (word[0] == "wait") {
            // Each frame runs world 1 then world 2, so a message world 1 sends reaches world 2 in
            // the same round, while one from world 2 waits a round.
            for (int i = int.Parse(word[1]); i > 0; i--) foreach (var w in worlds) w.Frame();
            return "";
        }
        var world = World.Current = worlds[int.Parse(word[0]) - 1];
        switch (word[1]) {
            case "click":
                // Calls the first active MonoBehaviour with a public method of that name, at once
                // and outside any frame; with none, First throws.
                World.Call(world.Behaviours().First(b => b.GetType().GetMethod(word[2]) != null), word[2]);
                break;
            case "type":
                GameObject.Find(word[2]).GetComponent<TMP_InputField>().text = word.Length > 3 ? word[3] : "";
                break;
            case "key":
                // A key press is both down and up in the next frame. Frame clears both sets, so
                // hold gives GetKeyDown for one frame. Axes are never cleared and persist.
                world.up.Add(Enum.Parse<KeyCode>(word[2]));
                goto case "hold";
            case "hold":
                world.down.Add(Enum.Parse<KeyCode>(word[2]));
                break;
            case "release":
                world.up.Add(Enum.Parse<KeyCode>(word[2]));
                break;
            case "axis":
                world.axes[word[2]] = float.Parse(word[3]);
                break;
            case "show":
                return Show(world);
            default:
                throw new ArgumentException("no such command: " + word[1]);
        }
        return "";
    }

    /// <summary>
    /// Prints the scene, the room and its member worlds, and the prefs. Then comes a line per
    /// active object in creation order: path, world position, facing when yaw isn't 0, and each
    /// component's part.
    /// </summary>
    static string Show(World world)
    {
        var room = world.room == null ? "" : $", room {world.room.Name} with players {string.Join(" ", world.room.members.Select(m => m.name))}";
        var text = $"scene {world.scene}{room}\nprefs{string.Concat(world.prefs.Select(p => $" {p.Key}={p.Value}"))}\n";
        foreach (var o in world.objects.Where(o => o.activeInHierarchy))
            text += Path(o.transform) + " " + o.transform.position + (o.transform.eulerAngles.y == 0 ? "" : $" facing {o.transform.eulerAngles.y:0.#}") + string.Concat(o.GetComponents<Component>().Select(Shows)) + "\n";
        return text;
    }

    /// <summary>
    /// Builds the path from the root, e.g. "Local player/FollowTarget"; null gives "nothing".
    /// </summary>
    static string Path(Transform t) => t == null ? "nothing" : t.parent == null ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;

    static string Shows(Component c) => c switch {
        Image i => " sprite " + i.sprite?.name,
        Slider s => " value " + s.value,
        TMP_InputField f => " text " + f.text,
        AudioSource a => (a.isPlaying ? " playing " + a.clip.name : "") + (a.lastOneShot == null ? "" : " one-shot " + a.lastOneShot.name),
        Animator a => string.Concat(a.values.Select(p => $" {p.Key}={p.Value}")),
        ParticleSystem p => p.isPlaying ? " playing" : "",
        ParticleSystemRenderer r => $" alpha {r.material.alpha:0.###}",
        CinemachineVirtualCamera v => $" follows {Path(v.Follow)}, looks at {Path(v.LookAt)}",
        _ => ""
    };

    /// <summary>
    /// Reads a command per line until end of input; an exception from a command becomes a "?
    /// message" line and reading goes on.
    /// </summary>
    static void Main()
    {
        var host = new Host();
        for (string line; (line = Console.ReadLine()) != null; ) {
            try {
                Console.Write(host.Run(line.Trim()));
            } catch (Exception e) {
                Console.WriteLine("? " + e.Message);
            }
        }
    }
}
