/*
 * Builds the game's scenes and prefabs in code. Start resets the Host and registers the two scene
 * builders on its first call only. On every call it then rebuilds all network prefabs into a new
 * NetworkProjectConfigAsset and loads scene 0. The builders create GameObjects and fill component
 * fields through reflection (Set, Wire, Inspect), so each field name passed as a string must match
 * a field of that component exactly. BuildGame, PrefabRef and Find read the config and options
 * that Start stores, so they depend on Start having run first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code what Unity's scene and prefab files hold: the lobby and game scenes, the avatars,
/// the actions and their effects, registered in the config, the build settings and Resources.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer indices are used both as GameObject.layer and as LayerMask bits, where a mask is 1
    /// &lt;&lt; layer: ground 6 gives 64 and hitbox 8 gives 256.
    /// </summary>
    public const int GroundLayer = 6;
    public const int PlayerLayer = 7;
    public const int HitboxLayer = 8;
    public const int ActionLayer = 9;

    /// <summary>
    /// Each avatar becomes a registered player prefab and an unregistered image prefab, which
    /// Resources holds under CharacterImagePrefabs/&lt;name&gt;.
    /// </summary>
    public static readonly string[] Avatars = { "Fox", "Dog", "Frog", "jt-g01", "TOMATOO", "Mela-Suke", "Mela-Kawa" };

    // Prefab names the code matches (ItemList), and the actions known by their class names.
    private static readonly Dictionary<string, Type> Actions = new Dictionary<string, Type>
    {
        ["ShortSwordD"] = typeof(NormalSword), ["ShortSwordC"] = typeof(NormalSword), ["ShortSwordB"] = typeof(NormalSword),
        ["HandgunC"] = typeof(Handgun), ["HandgunB"] = typeof(Handgun),
        ["AssaultRifleD"] = typeof(AssaultRifle), ["AssaultRifleC"] = typeof(AssaultRifle), ["AssaultRifleB"] = typeof(AssaultRifle),
        ["ShotgunD"] = typeof(Shotgun), ["ShotgunC"] = typeof(Shotgun), ["ShotgunB"] = typeof(Shotgun),
        ["SniperRifleD"] = typeof(SniperRifle), ["SniperRifleC"] = typeof(SniperRifle), ["SniperRifleB"] = typeof(SniperRifle),
        ["SubmachinegunD"] = typeof(SubmachineGun), ["SubmachinegunC"] = typeof(SubmachineGun), ["SubmachinegunB"] = typeof(SubmachineGun),
        ["AssassinDagger"] = typeof(AssassinDagger), ["FireBall"] = typeof(FireBall), ["Flamethrower"] = typeof(Flamethrower),
        ["OraOra"] = typeof(OraOra), ["Block"] = typeof(Block), ["Claymore"] = typeof(Claymore),
        ["FloatingCrate"] = typeof(FloatingBlock), ["PoisonGrenade"] = typeof(PoisonGrenade), ["Bomb"] = typeof(Bomb),
        ["FreezeGrenade"] = typeof(FreezeGrenade), ["GravityWell"] = typeof(GravityWell), ["Recovery"] = typeof(Recovery),
        ["SpeedBoost"] = typeof(SpeedBoost), ["Teleport"] = typeof(Teleport), ["Invisible"] = typeof(Invisible),
    };

    /// <summary>
    /// Action gives these types a Rigidbody and a solid (non-trigger) collider.
    /// </summary>
    private static readonly HashSet<Type> Thrown = new HashSet<Type> { typeof(Bomb), typeof(FreezeGrenade), typeof(PoisonGrenade), typeof(Block) };

    /// <summary>
    /// Replaced and made global on every BuildPrefabs call; PrefabRef and Find search only the
    /// current instance.
    /// </summary>
    private static NetworkProjectConfigAsset config;
    private static Options options;
    /// <summary>
    /// Kept across Start calls, so the lobby and game builders are registered only once while the
    /// prefabs are rebuilt on each call.
    /// </summary>
    private static bool registered;

    /// <summary>
    /// A fresh engine with both scenes registered and all prefabs made; the lobby is loaded.
    /// </summary>
    public static void Start(Options startOptions)
    {
        options = startOptions;
        Host.Reset();
        if (!registered)
        {
            // Build order: 0 the lobby, 1 the game.
            Host.RegisterScene(BuildLobby);
            Host.RegisterScene(BuildGame);
            registered = true;
        }
        // Runs after Host.Reset, so each Start makes a fresh config.
        BuildPrefabs();
        // Build index 0 is the lobby, because BuildLobby was registered first.
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Searches the current config by prefab name and turns the entry's GUID into a reference. A
    /// name that was never registered gives NetworkPrefabRef.Empty.
    /// </summary>
    public static NetworkPrefabRef PrefabRef(string name)
    {
        foreach (var entry in config.Prefabs)
        {
            if (entry.name == name)
            {
                return new NetworkPrefabRef(entry.AssetGuid.ToString());
            }
        }
        return NetworkPrefabRef.Empty;
    }

    private static void BuildLobby()
    {
        var globals = Obj("GlobalManagers");
        var globalManagers = globals.AddComponent<GlobalManagers>();
        // The two controllers sit on the same GameObject as GlobalManagers and are stored in its
        // fields by name.
        Set(globalManagers, "networkRunnerController", globals.AddComponent<NetworkRunnerController>());
        Set(globalManagers, "objectPoolingManager", globals.AddComponent<ObjectPoolingManager>());

        var canvas = Obj("LobbyCanvas").AddComponent<Canvas>().transform;
        // The loading canvas is a prefab, not a scene object. Both the room panel and
        // LobbyUIManager receive its LoadingCanvasController component.
        var loadingCanvas = Host.Prefab("LoadingCanvas", go =>
        {
            go.AddComponent<Canvas>();
            go.AddComponent<LoadingCanvasController>();
            Text("loadingText", go.transform).text = "Loading...";
        });

        var nickPanel = Obj("createNickNamePanel", canvas).AddComponent<CreateNickName>();
        var correct = Obj("correctChangeNickNameLabel", nickPanel.transform);
        Text("correctText", correct.transform).text = "NickName changed!";
        var incorrect = Obj("incorrectChangeNickNameLabel", nickPanel.transform);
        // Both labels start inactive; their children are still created and wired below.
        correct.SetActive(false);
        incorrect.SetActive(false);
        Wire(nickPanel, "panelType", LobbyPanelBase.LobbyPanelType.CreateNicknamePanel,
            "playerNickNameTMP", Text("playerNickNameTMP", nickPanel.transform), "inputField", Field("inputField", nickPanel.transform),
            "correctChangeNickNameLabel", correct, "incorrectChangeNickNameLabel", incorrect,
            "changeErrorText", Text("changeErrorText", incorrect.transform), "changeNicknameBtn", Btn("changeNicknameBtn", nickPanel.transform));

        var roomPanel = Obj("createOrJoinRoomPanel", canvas).AddComponent<CreateOrJoinRoom>();
        var createRoomPanel = Obj("createRoomPanel", roomPanel.transform);
        // RoomEntryUI's fields are set directly instead of through Set, because they are public.
        var roomEntry = Host.Prefab("RoomEntry", go =>
        {
            var entry = go.AddComponent<RoomEntryUI>();
            entry.roomNameText = Text("roomNameText", go.transform);
            entry.numberOfPlayersText = Text("numberOfPlayersText", go.transform);
            entry.entryRoomBtn = Btn("entryRoomBtn", go.transform);
        });
        // button1 to button4 are children of the create-room panel, and both button sprites are
        // 1x1 blanks.
        Wire(roomPanel, "panelType", LobbyPanelBase.LobbyPanelType.MiddleSectionPanel,
            "joinRandomRoomBtn", Btn("joinRandomRoomBtn", roomPanel.transform), "createRoomBtn", Btn("createRoomBtn", roomPanel.transform),
            "createRoomPanel", createRoomPanel, "closeRoomBtn", Btn("closeRoomBtn", createRoomPanel.transform),
            "createAndJoinRoomBtn", Btn("createAndJoinRoomBtn", createRoomPanel.transform),
            "createRoomInputField", Field("createRoomInputField", createRoomPanel.transform),
            "button1", Btn("button1", createRoomPanel.transform), "button2", Btn("button2", createRoomPanel.transform),
            "button3", Btn("button3", createRoomPanel.transform), "button4", Btn("button4", createRoomPanel.transform),
            "defaultButtonBGSprite", Blank("default"), "selectedButtonBGSprite", Blank("selected"),
            "roomListPanel", Obj("roomListPanel", roomPanel.transform), "roomEntryPrefab", roomEntry,
            "loadingCanvasControllerPrefab", loadingCanvas.GetComponent<LoadingCanvasController>());

        // The panels are passed in the order nickname panel, then room panel.
        Wire(Obj("LobbyUIManager").AddComponent<LobbyUIManager>(),
            "loadingCanvasControllerPrefab", loadingCanvas.GetComponent<LoadingCanvasController>(),
            "lobbyPanels", new LobbyPanelBase[] { nickPanel, roomPanel });
        Music("lobby theme");
    }

    private static void BuildGame()
    {
        // The ground box is 60 wide and 1 high and is centred at y -1, so its top is at y -0.5,
        // just below the spawn points at y 0.
        var ground = Obj("Ground", null, GroundLayer);
        ground.transform.position = new Vector3(0, -1, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(60, 1, 1);
        var sceneCamera = Obj("SceneCamera").AddComponent<Camera>();

        var itemList = Obj("ItemList").AddComponent<ItemList>();
        // ItemList's config field is set through Set, while Inventory's is assigned directly.
        Set(itemList, "networkProjectConfigAsset", config);
        var inventory = Obj("Inventory").AddComponent<Inventory>();
        inventory.networkProjectConfigAsset = config;
        Set(inventory, "isTestMode", options.TestMode);
        // A null option gives Empty. A name that matches no registered prefab also gives Empty,
        // through PrefabRef.
        inventory.equipLeftAction = options.Left == null ? NetworkPrefabRef.Empty : PrefabRef(options.Left);
        inventory.equipRightAction = options.Right == null ? NetworkPrefabRef.Empty : PrefabRef(options.Right);
        var userAssetManager = Obj("UserAssetManager").AddComponent<UserAssetManager>();
        Wire(userAssetManager, "itemList", itemList, "inventory", inventory);

        var canvas = Obj("GameCanvas").AddComponent<Canvas>().transform;
        var selectPanel = Obj("characterSelectPanel", canvas);
        Wire(selectPanel.AddComponent<CharacterSelect>(), "inventory", inventory,
            "characterDisplayParent", Obj("characterDisplayParent", selectPanel.transform).transform,
            "leftButton", Btn("leftButton", selectPanel.transform), "rightButton", Btn("rightButton", selectPanel.transform));
        var actionListPanel = Obj("actionListPanel", selectPanel.transform);
        var actionContent = Host.Prefab("ActionContent", go =>
        {
            Wire(go.AddComponent<ActionContentUI>(), "text", Text("actionNameText", go.transform),
                "image", Obj("actionImage", go.transform).AddComponent<Image>(), "equipButton", Btn("equipButton", go.transform), "sprite", Blank("no image"));
        });
        var leftActionButton = Btn("leftActionButton", selectPanel.transform);
        var rightActionButton = Btn("rightActionButton", selectPanel.transform);
        // The left and right images are the Image components that Btn added to the button objects.
        Wire(selectPanel.AddComponent<SelectActions>(), "userAssetManager", userAssetManager, "inventory", inventory,
            "actionContentUIPrefab", actionContent.GetComponent<ActionContentUI>(), "actionListPanel", actionListPanel,
            "actionListContent", actionListPanel.transform,
            "leftActionButton", leftActionButton, "leftActionImage", leftActionButton.GetComponent<Image>(), "leftActionText", Text("leftActionText", leftActionButton.transform),
            "rightActionButton", rightActionButton, "rightActionImage", rightActionButton.GetComponent<Image>(), "rightActionText", Text("rightActionText", rightActionButton.transform));

        var spawner = Obj("PlayerSpawnerController").AddComponent<PlayerSpawnerController>();
        var spawnPoints = new Transform[4];
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            spawnPoints[i] = Obj("SpawnPoint" + i, spawner.transform).transform;
            // The x positions step by 6 from -9, so the four spawn points land at -9, -3, 3 and 9.
            spawnPoints[i].position = new Vector3(-9 + 6 * i, 0, 0);
        }

        var gameManagerObject = Obj("GameManager");
        // In this scene, only the GameManager object carries a NetworkObject.
        gameManagerObject.AddComponent<NetworkObject>();
        var gameManager = gameManagerObject.AddComponent<GameManager>();
        Wire(spawner, "gameManager", gameManager, "spawnPoints", spawnPoints);
        var countdownPanel = Obj("countdownPanel", canvas).AddComponent<Image>();
        Wire(gameManager, "characterSelectPanel", selectPanel, "readyButton", Btn("readyButton", selectPanel.transform), "cam", sceneCamera,
            "timerText", Text("timerText", canvas), "countdownPanel", countdownPanel, "countdownTMP", Text("countdownTMP", countdownPanel.transform),
            "playerSpawnerController", spawner, "inventory", inventory);
        // The countdown panel is hidden only after its child text has been created and wired.
        countdownPanel.gameObject.SetActive(false);

        var gameOver = Obj("GameOverPanel", canvas);
        var child = Obj("childObj", gameOver.transform);
        var claim = Obj("claimBonusPanel", gameOver.transform);
        var loadingMessage = Obj("loadingMessagePanel", claim.transform);
        Text("loadingMessageText", loadingMessage.transform).text = "Sending your bonus...";
        Wire(claim.AddComponent<ClaimBonusPanel>(), "returnToLobbyButton", Btn("returnToLobbyButton", claim.transform),
            "assetNameText", Text("assetNameText", claim.transform), "assetImage", Obj("assetImage", claim.transform).AddComponent<Image>(),
            "loadingMessagePanel", loadingMessage, "userAssetManager", userAssetManager);
        var actionButton = Btn("actionButton", child.transform);
        Wire(gameOver.AddComponent<GameOverPanel>(), "actionButton", actionButton, "actionButtonText", Text("actionButtonText", actionButton.transform),
            "childObj", child, "winnerText", Text("winnerText", child.transform), "claimBonusPanel", claim);
        // The winner section and the bonus panel start hidden, after all their fields have been
        // wired.
        child.SetActive(false);
        claim.SetActive(false);
        Music("battle theme");
    }

    private static void BuildPrefabs()
    {
        // Setting Global makes every reader of the global config see this fresh instance.
        config = ScriptableObject.CreateInstance<NetworkProjectConfigAsset>();
        NetworkProjectConfigAsset.Global = config;

        // Effects, the pellet and the fist are registered before the actions, because Inspect
        // resolves action fields by name against entries already in the config. If the order were
        // reversed, PrefabRef would give Empty and Find would fail.
        Register(Effect("HitVFX"));
        Register(Effect("GroundHitVFX"));
        Register(Effect("ExplosionVFX"));
        Register(Effect("ActionEffect", typeof(ScaleChanger)));
        Register(Effect("GroundFireEffect", typeof(GroundFireEffect), typeof(PreventRotation)));
        Register(Host.Prefab("ShotgunPellet", go => Action(go, typeof(ShotgunPellet))));
        Register(Host.Prefab("OraOraFist", go => Action(go, typeof(OraOraFist))));
        foreach (var action in Actions)
        {
            Register(Host.Prefab(action.Key, go => Action(go, action.Value)));
        }
        foreach (var avatar in Avatars)
        {
            Register(Host.Prefab(avatar, Player));
            // The image prefab is only added to Resources, never to the config, and its sprite is
            // a blank named after the avatar.
            Resources.Register("CharacterImagePrefabs/" + avatar, Host.Prefab(avatar + "Image", go => go.AddComponent<Image>().sprite = Blank(avatar)));
        }

    }

    private static void Player(GameObject go)
    {
        // The body is on the player layer, and hits land on the child Hitbox in layer 8. Layer 8
        // is also the default mask that Inspect gives action scripts.
        go.layer = PlayerLayer;
        go.AddComponent<NetworkObject>();
        // The avatar prefab's mass.
        go.AddComponent<Rigidbody>().mass = 20;
        go.AddComponent<BoxCollider>();
        go.AddComponent<NetworkRigidbody>();
        var controller = go.AddComponent<PlayerController>();
        var weapon = go.AddComponent<PlayerWeaponController>();
        var visual = go.AddComponent<PlayerVisualController>();
        var health = go.AddComponent<PlayerHealthController>();
        var chat = go.AddComponent<PlayerChatController>();

        var visuals = Obj("Visuals", go.transform);
        visuals.AddComponent<SpriteRenderer>();
        Wire(visual, "animator", visuals.AddComponent<Animator>(), "visuals", visuals.transform);

        var cam = Obj("PlayerCamera", go.transform);
        cam.AddComponent<Camera>();
        cam.AddComponent<CinemachineVirtualCamera>().Follow = go.transform;
        var cameraController = cam.AddComponent<PlayerCameraController>();
        Set(cameraController, "impulseSource", cam.AddComponent<CinemachineImpulseSource>());
        // The follow camera is inactive in the prefab.
        cam.SetActive(false);

        var canvas = Obj("PlayerCanvas", go.transform);
        canvas.AddComponent<Canvas>();
        Set(chat, "inputField", Field("chatInputField", canvas.transform));
        Wire(health, "healthAmountText", Text("healthAmountText", canvas.transform), "playerCameraController", cameraController);

        var hitbox = Obj("Hitbox", go.transform, HitboxLayer).AddComponent<Hitbox>();
        // Extents of 0.5 on each axis make a 1-unit cube.
        hitbox.BoxExtents = new Vector3(0.5f, 0.5f, 0.5f);

        var pivot = Obj("GunPivot", go.transform).transform;
        var firePoint = Obj("FirePoint", pivot).transform;
        // The fire point sits 1.2 units along the pivot's local x axis, so rotating the pivot
        // swings it around the player.
        firePoint.localPosition = new Vector3(1.2f, 0, 0);
        Wire(weapon, "pivotToRotate", pivot, "firePointPos", firePoint);
        // groundLayer becomes 1 << 6 = 64, a mask of only the ground layer.
        Wire(controller, "playerChatController", chat, "playerNameText", Text("playerNameText", canvas.transform), "cam", cam,
            "groundLayer", (LayerMask)(1 << GroundLayer), "groundDetectionObj", Obj("GroundDetection", go.transform).transform,
            "jetPackPosition", Obj("JetPack", go.transform).transform, "jetPackVFX", Obj("jetPackVFX", go.transform).AddComponent<ParticleSystem>());
    }

    private static void Action(GameObject go, Type type)
    {
        // Blocks and crates stand in the way of shots as the ground does.
        go.layer = type == typeof(Block) || type == typeof(FloatingBlock) ? GroundLayer : ActionLayer;
        go.AddComponent<NetworkObject>();
        var collider = go.AddComponent<BoxCollider>();
        // Every action prefab gets a 0.4-unit cube collider.
        collider.size = new Vector3(0.4f, 0.4f, 0.4f);
        // Thrown bodies land on the ground and the floating crate is a platform; shots, mines and pickups are triggers.
        collider.isTrigger = !Thrown.Contains(type) && type != typeof(FloatingBlock);
        if (Thrown.Contains(type))
        {
            go.AddComponent<Rigidbody>();
        }
        if (type == typeof(FloatingBlock))
        {
            go.AddComponent<FloatingCharacter>();
        }
        // The script is added last. Inspect then fills its fields, including fields inherited from
        // base classes.
        Inspect(go.AddComponent(type));
    }

    /// <summary>
    /// What the inspector would set on an action's script: layer masks, effects and sub-prefabs by
    /// their field names.
    /// </summary>
    private static void Inspect(Component script)
    {
        // Fields walks up the base types, so private fields declared in base classes are matched
        // too.
        foreach (var field in Fields(script.GetType()))
        {
            // The name is lowercased so that substring tests such as "ground" match fields like
            // groundLayer.
            var name = field.Name.ToLower();
            if (field.FieldType == typeof(LayerMask))
            {
                // Tests run in order. A name with "ground" or "obstacle" gets 64, otherwise one
                // with "bullet" gets 1 << 9 = 512, and any other mask gets the hitbox layer, 256.
                field.SetValue(script, (LayerMask)(1 << (name.Contains("ground") || name.Contains("obstacle") ? GroundLayer : name.Contains("bullet") ? ActionLayer : HitboxLayer)));
            }
            else if (field.FieldType == typeof(AudioClip))
            {
                // A placeholder sound of one second.
                field.SetValue(script, AudioClip.Create(field.Name, 44100, 1, 44100, false));
            }
            else if (field.FieldType == typeof(GameObject) && name == "trail")
            {
                // A child object named trail is created under the script's GameObject.
                field.SetValue(script, Obj("trail", script.transform));
            }
            else if (field.FieldType == typeof(NetworkPrefabRef) || field.FieldType == typeof(GameObject) && name.Contains("effect"))
            {
                // The first matching substring wins. For example, "groundHitEffect" matches
                // "ground" before "effect", so it gets GroundFireEffect on a Flamethrower and
                // GroundHitVFX elsewhere. A name matching none gives null and leaves the field
                // unset.
                var prefab = name.Contains("pellet") ? "ShotgunPellet" : name.Contains("fistprefab") ? "OraOraFist"
                    : name.Contains("ground") ? (script is Flamethrower ? "GroundFireEffect" : "GroundHitVFX")
                    : name.Contains("explosion") ? "ExplosionVFX" : name.Contains("effect") ? "ActionEffect" : name.Contains("vfx") ? "HitVFX" : null;
                if (prefab != null)
                {
                    // GameObject fields get the registered prefab's object through Find.
                    // NetworkPrefabRef fields get a reference through PrefabRef.
                    field.SetValue(script, field.FieldType == typeof(GameObject) ? (object)Find(prefab).gameObject : PrefabRef(prefab));
                }
            }
        }
    }

    private static GameObject Effect(string name, params Type[] types)
    {
        // Every effect has a NetworkObject, a trigger collider, a ParticleSystem and a
        // DestroyMeTimer, plus any extra scripts, each filled by Inspect.
        return Host.Prefab(name, go =>
        {
            go.AddComponent<NetworkObject>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<ParticleSystem>();
            go.AddComponent<DestroyMeTimer>();
            foreach (var type in types)
            {
                Inspect(go.AddComponent(type));
            }
        });
    }

    private static GameObject Register(GameObject prefab)
    {
        // The GUID is the entry's 1-based position written as 32 hex digits. The first prefab gets
        // 31 zeros followed by 1, and the seventeenth ends in 11. The numbers stay unique only
        // because config is new on each BuildPrefabs call.
        config.Prefabs.Add(new NetworkPrefabSourceUnity
        {
            name = prefab.name,
            AssetGuid = new NetworkObjectGuid((config.Prefabs.Count + 1).ToString("x32")),
            Prefab = prefab.GetComponent<NetworkObject>()
        });
        return prefab;
    }

    private static NetworkObject Find(string name)
    {
        // List.Find gives null when no entry has the name, so reading Prefab would then throw; the
        // name must already be registered.
        return config.Prefabs.Find(entry => entry.name == name).Prefab;
    }

    private static void Music(string clip)
    {
        // Each scene builds its own BGMManager.
        var music = Obj("BGMManager").AddComponent<BGMManager>();
        music.audioSource = music.gameObject.AddComponent<AudioSource>();
        // The clip holds 44100 * 120 samples at 44100 Hz in 2 channels, which makes 120 seconds.
        music.bgmClips = new[] { AudioClip.Create(clip, 44100 * 120, 2, 44100, false) };
    }

    private static GameObject Obj(string name, Transform parent = null, int layer = 0)
    {
        // A null parent leaves the object at the scene root. Layer defaults to 0.
        var go = new GameObject(name) { layer = layer };
        if (parent != null)
        {
            // With worldPositionStays false, the child keeps a zero local position under its
            // parent.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    private static TextMeshProUGUI Text(string name, Transform parent)
    {
        return Obj(name, parent).AddComponent<TextMeshProUGUI>();
    }

    private static TMP_InputField Field(string name, Transform parent)
    {
        return Obj(name, parent).AddComponent<TMP_InputField>();
    }

    private static Button Btn(string name, Transform parent)
    {
        var go = Obj(name, parent);
        // The Image is added before the Button. SelectActions later reads it with
        // GetComponent<Image> as the button's picture.
        go.AddComponent<Image>();
        return go.AddComponent<Button>();
    }

    private static Sprite Blank(string name)
    {
        // The sprite is a 1x1 texture covering the whole rect, with its pivot at the corner.
        var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    private static void Wire(object target, params object[] namesAndValues)
    {
        // The arguments alternate name and value. Wire(x, "a", 1, "b", 2) calls Set(x, "a", 1) and
        // then Set(x, "b", 2). Each even slot must be a string, and the count must be even or the
        // last read goes past the end.
        for (int i = 0; i < namesAndValues.Length; i += 2)
        {
            Set(target, (string)namesAndValues[i], namesAndValues[i + 1]);
        }
    }

    /// <summary>
    /// Sets a serialized field as the inspector would.
    /// </summary>
    public static void Set(object target, string name, object value)
    {
        // Fields start at the most derived type, so if a base class has a field of the same name,
        // only the derived field is set.
        foreach (var field in Fields(target.GetType()))
        {
            if (field.Name == name)
            {
                field.SetValue(target, value);
                return;
            }
        }
        // An unknown name fails here with the type and field name, which stops scene building at
        // that point.
        throw new MissingFieldException(target.GetType().Name, name);
    }

    private static IEnumerable<FieldInfo> Fields(Type type)
    {
        // The walk ends after System.Object, whose BaseType is null.
        for (; type != null; type = type.BaseType)
        {
            // DeclaredOnly on each level returns every field exactly once. Without the walk up the
            // hierarchy, private fields of base classes would not be returned at all.
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                yield return field;
            }
        }
    }
}
