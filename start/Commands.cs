/*
 * Replays text commands against the running game. Each line is split into words and dispatched to
 * a click, typing, a key, an axis, a mouse move or a remote-peer action, after which one frame is
 * advanced. Remote peers are tracked by nickname, and a peer whose avatar has just appeared gets
 * its nickname and equipped actions delivered as RPCs once. Show walks the scene hierarchy to
 * print what is visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Plays one typed command on the game, as a person at the screen (or a remote peer) would.
/// </summary>
public class Commands
{
    /// <summary>
    /// Maps each nickname to the remote player it stands for.
    /// </summary>
    private readonly Dictionary<string, PlayerRef> peers = new Dictionary<string, PlayerRef>();
    /// <summary>
    /// For each peer, the left and right action names to equip when its avatar appears.
    /// </summary>
    private readonly Dictionary<PlayerRef, string[]> equips = new Dictionary<PlayerRef, string[]>();
    /// <summary>
    /// The last aim point for each peer, reused when an input line gives none.
    /// </summary>
    private readonly Dictionary<PlayerRef, Vector2> aims = new Dictionary<PlayerRef, Vector2>();
    /// <summary>
    /// Avatars that have already been sent their nickname and actions; a failing Add marks a
    /// repeat.
    /// </summary>
    private readonly HashSet<NetworkObject> joinedAvatars = new HashSet<NetworkObject>();

    public Commands(Options options)
    {
        Scenes.Start(options);
        Frame();
    }

    /// <summary>
    /// Runs one command line; false when it asks to quit.
    /// </summary>
    public bool Run(string line)
    {
        // Empty words are dropped, so extra spaces change nothing, and a line starting with # is
        // skipped as a comment.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        try
        {
            switch (words[0])
            {
                case "quit": return false;
                // quit, wait, show and unknown commands return without the extra frame below,
                // while every other command is followed by one frame.
                case "wait": Wait(Number(words[1])); return true;
                case "show": Console.Write(Show()); return true;
                case "click": Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1); break;
                case "type": Type(words[1], string.Join(" ", words.Skip(2))); break;
                case "key": Key(Enum.Parse<KeyCode>(words[1], true), words[2] == "down"); break;
                case "axis": Input.SetAxis(words[1], Number(words[2])); break;
                case "button": Input.SetButton(words[1], words[2] == "down"); break;
                case "mouse": Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0); break;
                case "peer": Peer(words); break;
                default: Console.WriteLine("unknown command: " + words[0]); return true;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            // A missing word, an unparsable number or an unknown key name is reported for the
            // line, and no frame is advanced.
            Console.WriteLine("can't read: " + line);
            return true;
        }
        Frame();
        return true;
    }

    public void Wait(float seconds)
    {
        // Each frame counts as a sixtieth of a second, rounded up: wait 0.5 runs 30 frames, and
        // wait 0.01 runs one.
        for (int frames = Mathf.CeilToInt(seconds * 60); frames > 0; frames--)
        {
            Frame();
        }
    }

    private void Frame()
    {
        Host.Frame();
        // A remote peer names itself and hands its actions over once its avatar is spawned.
        var runner = Runner();
        if (runner == null)
        {
            return;
        }
        // Only peers whose avatar exists and has not been handled before get the RPCs, so each
        // spawn gets them once.
        foreach (var peer in peers)
        {
            if (runner.TryGetPlayerObject(peer.Value, out var avatar) && joinedAvatars.Add(avatar))
            {
                runner.DeliverRpc(peer.Value, avatar.GetComponent<PlayerController>(), "RpcSetNickName", peer.Key);
                // Without an equip command, the peer's actions are left unset.
                if (equips.TryGetValue(peer.Value, out var equip))
                {
                    runner.DeliverRpc(peer.Value, avatar.GetComponent<PlayerWeaponController>(), "RpcSetEquippedActions", Scenes.PrefabRef(equip[0]), Scenes.PrefabRef(equip[1]));
                }
            }
        }
    }

    private static NetworkRunner Runner()
    {
        // Null before GlobalManagers exists or while no game runner has been started.
        return GlobalManagers.Instance ? GlobalManagers.Instance.NetworkRunnerController.GetNetworkRunnerInstance() : null;
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static void Click(string name, int index)
    {
        // The index counts from one among buttons of the same name, inactive ones included: click
        // Play 2 picks the second.
        var button = Object.FindObjectsOfType<Button>(true).Where(b => b.name == name).Skip(index - 1).FirstOrDefault();
        if (button == null)
        {
            Console.WriteLine("no button " + name);
        }
        else if (Hidden(button.transform))
        {
            Console.WriteLine(name + " is hidden");
        }
        else if (!button.interactable)
        {
            Console.WriteLine(name + " is disabled");
        }
        else
        {
            button.onClick.Invoke();
        }
    }

    private static void Type(string name, string text)
    {
        var field = Object.FindObjectsOfType<TMP_InputField>(true).FirstOrDefault(f => f.name == name);
        if (field == null || Hidden(field.transform))
        {
            Console.WriteLine(field == null ? "no input field " + name : name + " is hidden");
            return;
        }
        // Other fields lose focus first, so only the typed field reads as focused when the chat
        // check runs.
        Unfocus();
        field.isFocused = true;
        field.text = text;
    }

    private static void Key(KeyCode key, bool down)
    {
        Input.SetKey(key, down);
        // Pressing Return down also takes focus away from every field.
        if (key == KeyCode.Return && down)
        {
            Unfocus();
        }
    }

    private static void Unfocus()
    {
        foreach (var field in Object.FindObjectsOfType<TMP_InputField>(true))
        {
            field.isFocused = false;
        }
    }

    private void Peer(string[] words)
    {
        var runner = Runner();
        if (runner == null)
        {
            Console.WriteLine("no game is running");
            return;
        }
        var nick = words[2];
        if (words[1] == "join")
        {
            // A join that the runner refuses returns PlayerRef.None and is ignored without a
            // message.
            var player = runner.AddRemotePlayer();
            if (player == PlayerRef.None)
            {
                return;
            }
            peers[nick] = player;
            // A client always sends input, if only an empty one.
            runner.SetRemoteInput(player, new PlayerData());
            // The peer is announced to the GameManager as if it had sent the join RPC itself.
            runner.DeliverRpc(player, Object.FindObjectOfType<GameManager>(), "RPC_SetPlayerJoined", player);
            return;
        }
        if (!peers.TryGetValue(nick, out var peer))
        {
            Console.WriteLine("no peer " + nick);
            return;
        }
        switch (words[1])
        {
            case "ready":
                var gameManager = Object.FindObjectOfType<GameManager>();
                // Picks the avatar by prefab name before marking the peer ready.
                runner.DeliverRpc(peer, gameManager, "RPC_SetPlayerUseAvatar", peer, Scenes.PrefabRef(words[3]));
                runner.DeliverRpc(peer, gameManager, "RPC_SetPlayerReady", peer);
                break;
            case "equip":
                // Only stored here; the actions are sent once the avatar appears in Frame.
                equips[peer] = new[] { words[3], words[4] };
                break;
            case "input":
                runner.SetRemoteInput(peer, PeerInput(runner, peer, words.Skip(3).ToList()));
                break;
            case "leave":
                // The nickname is dropped, while the avatar stays in the handled set.
                runner.RemoveRemotePlayer(peer);
                peers.Remove(nick);
                break;
            default:
                Console.WriteLine("unknown peer command: " + words[1]);
                break;
        }
    }

    /// <summary>
    /// H [jet] [fire1] [fire2] [X Y]: the peer's axis, held buttons and aim point in world units.
    /// </summary>
    private PlayerData PeerInput(NetworkRunner runner, PlayerRef peer, List<string> words)
    {
        var data = new PlayerData { HorizontalInput = Number(words[0]) };
        data.NetworkButtons.Set(PlayerController.PlayerInputButtons.Jetpack, words.Contains("jet"));
        data.NetworkButtons.Set(PlayerController.PlayerInputButtons.Shoot, words.Contains("fire1"));
        data.NetworkButtons.Set(PlayerController.PlayerInputButtons.Throw, words.Contains("fire2"));
        // Numbers after the axis become the aim only when exactly two are given: input 1 fire1 3 4
        // aims at (3, 4).
        var numbers = words.Skip(1).Where(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _)).ToList();
        if (numbers.Count == 2)
        {
            aims[peer] = new Vector2(Number(numbers[0]), Number(numbers[1]));
        }
        // If no aim was ever given, the aim stays at the origin.
        aims.TryGetValue(peer, out var aim);
        data.MousePosition = aim;
        // The rotation is left at its default while the peer has no avatar.
        if (runner.TryGetPlayerObject(peer, out var avatar))
        {
            var direction = aim - (Vector2)avatar.transform.position;
            data.GunPivotRotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
        }
        return data;
    }

    /// <summary>
    /// Hidden by a zero scale or a disabled canvas somewhere up the hierarchy, or inactive.
    /// </summary>
    private static bool Hidden(Transform transform)
    {
        // An object that is inactive anywhere up the chain counts as hidden before the scale and
        // canvas walk runs.
        if (!transform.gameObject.activeInHierarchy)
        {
            return true;
        }
        for (; transform != null; transform = transform.parent)
        {
            var canvas = transform.GetComponent<Canvas>();
            // A panel scaled to zero on x, or one under a disabled canvas, counts as hidden even
            // while it is active.
            if (transform.localScale.x == 0 || canvas != null && !canvas.enabled)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The screen: active texts, fields, images and buttons with their state, players with their
    /// place; panels hidden by scale or a disabled canvas are named and marked, their contents left out.
    /// </summary>
    public static string Show()
    {
        var screen = new StringBuilder();
        // Each root is printed with its whole tree, so the output follows the hierarchy.
        foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
        {
            Show(root, 0, screen);
        }
        return screen.ToString();
    }

    private static void Show(Transform transform, int depth, StringBuilder screen)
    {
        var go = transform.gameObject;
        // Inactive objects and all their children are left out.
        if (!go.activeSelf)
        {
            return;
        }
        var indent = new string(' ', depth * 2);
        var canvas = go.GetComponent<Canvas>();
        // A hidden panel prints its name once, and its children are skipped.
        if (transform.localScale.x == 0 || canvas != null && !canvas.enabled)
        {
            screen.AppendLine(indent + go.name + " (hidden)");
            return;
        }
        // The first matching component decides the line: a button, then an input field, then
        // non-empty text, then a player's position. Otherwise there is no line unless the object
        // has an image.
        var line = go.GetComponent<Button>() is Button button ? $"[{go.name}]{(button.interactable ? "" : " (disabled)")}"
            : go.GetComponent<TMP_InputField>() is TMP_InputField field ? $"{go.name} = \"{field.text}\"{(field.isFocused ? " (focused)" : "")}"
            : go.GetComponent<TMP_Text>() is TMP_Text text && !string.IsNullOrEmpty(text.text) ? $"{go.name}: {text.text}"
            : go.GetComponent<PlayerController>() != null ? $"{go.name} at ({transform.position.x:0.##}, {transform.position.y:0.##})"
            : null;
        var image = go.GetComponent<Image>();
        if (image != null && image.sprite != null)
        {
            // A sprite without a name is shown by its texture size, as in <64x64>.
            var sprite = string.IsNullOrEmpty(image.sprite.name) ? $"{image.sprite.texture.width}x{image.sprite.texture.height}" : image.sprite.name;
            // An image alone still gets a line, under the object's name.
            line = (line ?? go.name) + $" <{sprite}>";
        }
        if (line != null)
        {
            screen.AppendLine(indent + line);
        }
        foreach (Transform child in transform)
        {
            Show(child, depth + 1, screen);
        }
    }
}
