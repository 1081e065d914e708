// The game scene: network manager, game and client managers, the map with its target dummy, the
// lobby camera, the UI, and the prefabs of the player, the four guns and their projectiles.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    static readonly LayerMask World = 1 << DefaultLayer, Shootable = (1 << DefaultLayer) | (1 << HitboxLayer);

    static Slider Bar(string name, Transform parent, Vector3 position) =>
        Make(name, parent, position, typeof(Slider)).GetComponent<Slider>();

    static Image Picture(string name, Transform parent, Color color)
    {
        var image = Make(name, parent, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        image.color = color;
        return image;
    }

    /// <summary>A world health bar: the bar, the bar that follows it, and its fill.</summary>
    static void HealthBars(SERVER_EntityScript entity, Transform parent, float height)
    {
        entity.healthBar = Bar("HealthBar", parent, new Vector3(0, height, 0));
        entity.healthBar.value = 1;
        entity.healthBarFollow = Bar("HealthBarFollow", entity.healthBar.transform, Vector3.zero);
        entity.healthBarFill = Picture("HealthBarFill", entity.healthBar.transform, Color.red);
        entity.headshotParticleSystem = Make("HeadshotParticles", parent, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
    }

    static T Gun<T>(string name, Transform prefabs, int magazine, int attackSpeed) where T : SERVER_WeaponScript
    {
        var gun = Make(name, prefabs, typeof(T)).GetComponent<T>();
        gun.pivot = Make("Pivot", gun.transform).transform;
        gun.tracerPos = Make("TracerPos", gun.transform, new Vector3(0, 0, 0.5f)).transform;
        gun.ammoType = new Sprite(name + "Ammo");
        gun.SFX_GenericHitSound = new AudioClip("HitSound");
        gun.wv_magazineSize = magazine;
        gun.wv_attackSpeed = attackSpeed;
        gun.wv_equipSpeed = 30;
        gun.wv_reloadSpeed = 60;
        gun.wv_spread = new Vector2(1, 2);
        return gun;
    }

    static T Hitscan<T>(string name, Transform prefabs, int magazine, int attackSpeed, GameObject tracer) where T : WEAPON_BasicGun
    {
        T gun = Gun<T>(name, prefabs, magazine, attackSpeed);
        gun.bullet = tracer;
        gun.SFX_FireClip = new AudioClip(name + "Shot");
        gun.PAS_onFire = Make("MuzzleFlash", gun.tracerPos, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        if (typeof(T) != typeof(WEAPON_BasicGun)) gun.damageSource = gun.gameObject.AddComponent<WEAPON_DamageScript>();
        return gun;
    }

    public static void Game()
    {
        GameObject network = NetworkManagerObject();
        GameObject prefabs = Make("Prefabs", null);

        // Prefabs: bullet tracer, explosion, grenade, the four guns and the player.
        GameObject tracer = Make("BulletTracer", prefabs.transform, typeof(LineRenderer), typeof(CLIENT_PRJ_Bullet));
        tracer.GetComponent<CLIENT_PRJ_Bullet>().lr = tracer.GetComponent<LineRenderer>();

        var explosion = Make("Explosion", prefabs.transform, typeof(AudioSource), typeof(SERVER_ExplosionScript)).GetComponent<SERVER_ExplosionScript>();
        explosion.explosionParticles = new List<ParticleSystem> { Make("ExplosionParticles", explosion.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>() };
        explosion.explosionSound = new AudioClip("ExplosionSound");
        explosion.explosionAudioSource = explosion.GetComponent<AudioSource>();
        explosion.explosiveCollider = Make("ExplosiveCollider", explosion.transform).transform;
        explosion.wv_explosionSize = 3;
        explosion.wv_explosionLength = 0.5f;
        explosion.wv_explosionWidthMultiplier = 3;
        explosion.wv_damage = 50;
        explosion.wv_selfDamage = 20;
        explosion.wv_explosionKnockback = 15;
        explosion.wv_selfExplosionKnockback = 12;

        var grenade = Make("Grenade", prefabs.transform, typeof(SphereCollider), typeof(PROJ_GrenadeLauncher_GrenadeScript)).GetComponent<PROJ_GrenadeLauncher_GrenadeScript>();
        grenade.gameObject.layer = ProjectileLayer;
        grenade.GetComponent<SphereCollider>().radius = 0.2f;
        grenade.GetComponent<SphereCollider>().isTrigger = true;
        grenade.child = Make("Model", grenade.transform).transform;
        grenade.explosionObj = explosion;
        grenade.collisionMask = Shootable;
        grenade.colliderWidth = 0.2f;

        var rifle = Hitscan<WEAPON_BasicGun>("Rifle", prefabs.transform, 30, 5, tracer);
        rifle.wv_isFullAuto = true;
        var falloff = rifle.gameObject.AddComponent<WEAPON_BasicDamageFalloffScript>();
        falloff.damageCurveOverDistance = AnimationCurve.Linear(0, 20, 1, 10);
        rifle.damageSource = falloff;
        rifle.gameObject.AddComponent<WEAPON_InaccuracyScript>();

        var launcher = Gun<WEAPON_BasicProjectileWeapon>("GrenadeLauncher", prefabs.transform, 4, 30);
        launcher.projectilePrefab = grenade.gameObject;
        launcher.projectileMuzzleVelocity = 20;
        launcher.SFX_FireClip = new AudioClip("GrenadeLauncherShot");

        var shotgun = Hitscan<WEAPON_ShotgunScript>("Shotgun", prefabs.transform, 6, 40, tracer);
        shotgun.bulletCount = 8;
        shotgun.wv_maxRange = 30;
        shotgun.gameObject.AddComponent<WEAPON_InaccuracyScript>().STILL_INACCURACY = 6;

        var burst = Hitscan<WEAPON_GunAlternateModesScript>("BurstRifle", prefabs.transform, 24, 20, tracer);
        burst.burstFireSettings = new BurstFire { enabled = true, burstLength = 3, burstDelayBetweenBullets = 4 };

        GameObject player = Make("Player", prefabs.transform, typeof(CharacterController), typeof(Animator), typeof(AudioSource),
            typeof(PLAYER_PlayerScript), typeof(SERVER_EntityScript));
        player.tag = "Player";
        player.layer = PlayerLayer;
        var pls = player.GetComponent<PLAYER_PlayerScript>();
        pls._camera = Make("Camera", player.transform, new Vector3(0, 0.6f, 0), typeof(Camera)).transform;
        pls.UI_physObjs = Make("UI_physObjs", player.transform).transform;
        pls.WeaponAnchorObj = Make("WeaponAnchorObj", player.transform, new Vector3(0, 0.6f, 0)).transform;
        pls.headCollider = Box<BoxCollider>("HB_head", player.transform, new Vector3(0, 0.6f, 0), new Vector3(0.5f, 0.5f, 0.5f), HitboxLayer, true);
        pls.bodyCollider = Box<BoxCollider>("HB_body", player.transform, new Vector3(0, -0.3f, 0), new Vector3(0.8f, 1.2f, 0.8f), HitboxLayer, true);
        GameObject sfx = Make("SFX_AudioSource", player.transform, typeof(AudioSource), typeof(AudioSource), typeof(CLIENT_AudioSourcePool));
        sfx.GetComponent<CLIENT_AudioSourcePool>().audioSources = sfx.GetComponents<AudioSource>();
        pls.nametag = Make("Nametag", player.transform, new Vector3(0, 1.3f, 0), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        pls.anim = player.GetComponent<Animator>();
        pls.PlayerAudioSource = player.GetComponent<AudioSource>();
        pls.visibilityBlockers = World;
        pls.UIhealthBar = Bar("UIHealthBar", player.transform, Vector3.zero);
        var entity = player.GetComponent<SERVER_EntityScript>();
        entity.entityName = "player";
        HealthBars(entity, player.transform, 1.5f);
        pls.healthBar = entity.healthBar.gameObject;

        // The game and client managers.
        GameObject gameManager = Make("GameManager", null, typeof(SERVER_GameManagementScript), typeof(NETWORK_PlayerDataManager), typeof(SERVER_settingsScript));
        var settings = gameManager.GetComponent<SERVER_settingsScript>();
        settings.defaultMoveSpeed = 40;
        settings.defaultJumpForce = 10;
        settings.defaultGravityMult = 0.5f;
        settings.defaultGroundDrag = 0.9f;
        settings.defaultAerialDrag = 0.99f;
        settings.defaultGroundedLayers = World;
        var clientManager = Make("ClientManager", null, typeof(CLIENT_ClientManager), typeof(CLIENT_ClientSettingsScript)).GetComponent<CLIENT_ClientManager>();
        clientManager.universalMask = Shootable;
        clientManager.gunsList = new List<SERVER_WeaponScript> { rifle, launcher, shotgun, burst };
        var clientSettings = clientManager.GetComponent<CLIENT_ClientSettingsScript>();
        clientSettings.cv_hitMarkersEnabled = true;

        // The map, with a trigger zone and a solid box on the path of the target dummy, which walks
        // to and fro in front of the first spawn point.
        var map = Make("Map", null, typeof(SERVER_MapScript)).GetComponent<SERVER_MapScript>();
        Make("Floor", map.transform, new Vector3(0, -0.5f, 0), typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(30, 1, 30);
        Box<Transform>("Wall", map.transform, new Vector3(-4, 2, -4), new Vector3(3, 4, 3), DefaultLayer);
        Box<SERVER_colliderForwardScript>("DummyZone", map.transform, new Vector3(0, 1, 8), new Vector3(1, 2, 1), IgnoreRaycastLayer, true)
            .layerMask = 1 << HitboxLayer;
        Box<CLIENT_ColliderHelpScript>("DummyBlock", map.transform, new Vector3(0.6f, 0.5f, 12), new Vector3(0.5f, 0.5f, 0.5f), DefaultLayer);
        map.respawns_FFA = new[] { new Vector3(0, 1.05f, 0), new Vector3(4, 1.05f, 4), new Vector3(-8, 1.05f, -8) }
            .Select((p, i) => Make("Spawn" + i, map.transform, p).transform).ToList();
        map.respawns_BLUE = new List<Transform>();
        map.respawns_RED = new List<Transform>();

        var dummy = Make("TargetDummy", null, new Vector3(0, 1.05f, 4), typeof(SERVER_TargetDummyScript)).GetComponent<SERVER_TargetDummyScript>();
        dummy.entityName = "dummy";
        dummy.pos1 = new Vector3(0, 1.05f, 4);
        dummy.pos2 = new Vector3(0, 1.05f, 14);
        dummy.speed = 0.01f;
        Box<Transform>("HB_body", dummy.transform, new Vector3(0, -0.3f, 0), new Vector3(0.8f, 1.2f, 0.8f), HitboxLayer);
        Box<Transform>("HB_head", dummy.transform, new Vector3(0, 0.6f, 0), new Vector3(0.5f, 0.5f, 0.5f), HitboxLayer);
        HealthBars(dummy, dummy.transform, 1.5f);

        GameObject lobbyCamera = Make("LobbyCamera", null, new Vector3(20, 10, 0), typeof(Camera));
        lobbyCamera.tag = "MainCamera";
        Make("EditorOnly", null, typeof(DEV_EditorOnly), typeof(DEV_ServerCameraScript));

        // The UI.
        Transform canvas = Make("Canvas", null, typeof(RectTransform)).transform;
        var panel = Make("NetworkPanel", canvas, typeof(RectTransform), typeof(networkButtonScript)).GetComponent<networkButtonScript>();
        panel._networkManager = networkManager;
        Set(panel, "optionsHider", Picture("OptionsCover", panel.transform, Color.white).gameObject);
        Set(panel, "onlineHostButton", Make("HostButton", panel.transform, typeof(Button)).GetComponent<Button>());
        Set(panel, "onlineClientButton", Make("JoinButton", panel.transform, typeof(Button)).GetComponent<Button>());
        Set(panel, "nameField", Make("NameField", panel.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        Set(panel, "codeField", Make("CodeField", panel.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        GameObject codeDisplay = Make("CodeDisplay", canvas, typeof(RectTransform));
        codeDisplay.SetActive(false);
        Set(panel, "codeDisplayParent", codeDisplay);
        Set(panel, "codeDisplay", Make("CodeText", codeDisplay.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        Set(panel, "codeObfuscator", Picture("CodeObfuscator", codeDisplay.transform, Color.white).gameObject);
        Set(panel, "toggleCodeDisplay", Make("ToggleCodeButton", codeDisplay.transform, typeof(Button)).GetComponent<Button>());

        gameManager.GetComponent<SERVER_GameManagementScript>().scoreboard =
            Make("Scoreboard", canvas, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

        var ammo = Make("AmmoDisplay", canvas, typeof(RectTransform), typeof(CLIENT_AmmoDisplayScript)).GetComponent<CLIENT_AmmoDisplayScript>();
        Set(ammo, "text", Make("AmmoText", ammo.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        Set(ammo, "image", Picture("AmmoIcon", ammo.transform, Color.white));

        var crosshair = Make("Crosshair", canvas, typeof(RectTransform), typeof(CLIENT_DynamicCrosshairScript)).GetComponent<CLIENT_DynamicCrosshairScript>();
        crosshair.crosshairParts = new[] { "Top", "Bottom", "Right", "Left" }
            .Select(n => (RectTransform)Picture("Crosshair" + n, crosshair.transform, Color.white).transform).ToList();

        var hitMarker = Make("HitMarker", canvas, typeof(RectTransform), typeof(CLIENT_HitMarkerScript)).GetComponent<CLIENT_HitMarkerScript>();
        hitMarker.backwardsHitMarkerTransform = new List<Transform> { Picture("HitMarkerPart", hitMarker.transform, Color.white).transform };

        clientManager.currentDamageIndicatorImage = Picture("DamageIndicator", canvas, new Color(1, 0, 0, 0));

        GameObject menu = Make("SettingsMenu", canvas, typeof(RectTransform));
        menu.SetActive(false);
        clientManager.settingsMenu = menu;
        CLIENT_SliderHelperScript Setting(string name, bool exponential, float low, float high)
        {
            var helper = Make(name, menu.transform, typeof(CLIENT_SliderHelperScript)).GetComponent<CLIENT_SliderHelperScript>();
            helper.symbol = name;
            helper.isExponential = exponential;
            helper.low = low;
            helper.high = high;
            helper._slider = Bar(name + "Slider", helper.transform, Vector3.zero);
            helper._slider.onValueChanged.AddListener(helper.onSliderChange);
            helper._inputField = Make(name + "Field", helper.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            return helper;
        }
        clientSettings.ss_xSens = Setting("XSens", true, 0.1f, 10);
        clientSettings.ss_ySens = Setting("YSens", true, 0.1f, 10);
        clientSettings.ss_globalVolume = Setting("Volume", false, 0, 1);

        Transform selection = Make("WeaponSelection", canvas, typeof(RectTransform)).transform;
        for (int slot = 0; slot < 2; slot++)
            for (int id = 0; id < clientManager.gunsList.Count; id++)
            {
                GameObject button = Make("Slot" + slot + "Gun" + id, selection, typeof(Button), typeof(CLIENT_WeaponSelectionScript));
                var choice = button.GetComponent<CLIENT_WeaponSelectionScript>();
                choice.slot = slot;
                choice.ID = id;
                button.GetComponent<Button>().onClick.AddListener(choice.whenClicked);
            }

        SpawnPlayers(player, id => map.respawns_FFA[id % map.respawns_FFA.Count].position);
        Load();
    }
}
