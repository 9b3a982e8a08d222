// The level scene, registered under each map name (map_tutor, map1, map2, map3, map_survive): one
// plain layout for all maps. The player walks along x at z = 0 (the side view looks along +z);
// the zombie spawners stand ahead of it, the map border further on.
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Make = Example.Build;

namespace Example
{
    public static class LevelScene
    {
        public static readonly string[] ZombieNames = { "ZMan_mult_mob", "ZFat_mult_mob", "ZSoldier_mult_mob", "ZWoman_mult_mob" };

        public static void Build(string mapName)
        {
            // The sun first: LevelManager sets its shadows, ZSpawner reads its direction.
            GameObject sun = Make.Obj("Sun", null, new Vector3(0f, 20f, 0f), typeof(Light));
            sun.tag = "MainLight";
            sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);

            // LevelManager before the lamps: its Awake sets LighterEnable.isEnabled before their OnEnable.
            // One zone per sector; only the saved locationNum stays on.
            var level = Make.Obj("LevelManager", null, typeof(LevelManager)).GetComponent<LevelManager>();
            level.theSun = sun.GetComponent<Light>();
            // map3 is the night map: the flashlights and night lamps are lit there.
            level.isNight = mapName == "map3";
            level.zones = new Transform[3];
            for (int i = 0; i < 3; i++)
                level.zones[i] = Make.Obj("Zone" + i, level.transform, new Vector3(20f * (i - 1), 0f, 10f)).transform;

            MainCamera();

            GameObject ground = Make.Obj("Ground", null, typeof(BoxCollider), typeof(MeshRenderer), typeof(MaterialType));
            ground.layer = LayerMask.NameToLayer("Default");
            ground.GetComponent<BoxCollider>().center = new Vector3(0f, -0.5f, 0f);
            ground.GetComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            ground.GetComponent<MaterialType>().TypeOfMaterial = MaterialType.MaterialTypeEnum.Dirt;

            Make.Obj("LocationCenter", null, new Vector3(0f, 0f, 10f)).tag = "LocationCenter";
            Make.Obj("AdmobReq", null, typeof(AdmobReq));

            // The master picks one child as the spawn point and spawns the player there by RPC.
            GameObject spawn = Make.Obj("PlayerSpawn", null, typeof(PhotonView), typeof(PlayerSpawn));
            spawn.GetComponent<PlayerSpawn>().fwdVector = Vector3.forward;
            for (int i = 0; i < 3; i++)
                Make.Obj("SpawnPoint" + i, spawn.transform, new Vector3(4f * (i - 1), 0f, 0f), typeof(MeshRenderer));

            // map3's last sector adds the AI bot, a player copy: its spawner sits in that sector's zone.
            Spawners(mapName == "map3" ? level.zones[2] : null);
            Loot();
            MapBorder();
            Radar();
            SmallBehaviours();
        }

        static void MainCamera()
        {
            GameObject cam = Make.Obj("Main Camera", null, new Vector3(0f, 2f, -6f),
                typeof(Camera), typeof(Animator), typeof(PostProcessingBehaviour), typeof(CamClippingDistances),
                typeof(AudioSource), typeof(NoticeSounds));
            cam.tag = "MainCamera";
            cam.GetComponent<Camera>().farClipPlane = 300f;
            // The cutscene F5 plays (CameraSFXProcessor, on the player, drives it): its end switches the animator off.
            var cut = cam.GetComponent<Animator>();
            cut.runtimeAnimatorController = new RuntimeAnimatorController { name = "CameraCutscenes" };
            cut.AddTransition("playTrig", "Cutscene", 1f);
            cut.AddStateBehaviour("Cutscene", new animatorFireEnd());
            cam.GetComponent<PostProcessingBehaviour>().profile = new PostProcessingProfile();
            // One entry per layer; zeros become the far plane. Zombie parts (Water) cull at 150.
            var clip = cam.GetComponent<CamClippingDistances>();
            clip.layerDistances = new float[32];
            clip.layerDistances[LayerMask.NameToLayer("Water")] = 150f;

            // F8 turns the screen effects (the blood overlay) off and on.
            var notice = cam.GetComponent<NoticeSounds>();
            notice.headShotClip = Make.Clip("headShot");
            notice.effects = Make.Obj("Effects", cam.transform, typeof(BleedBehavior)).transform;

            // Turns its own object by the screen's aspect: a separate pivot, as the player moves the camera itself.
            Make.Obj("CameraCorrection", null, new Vector3(0f, 2f, 0f), typeof(CameraCorrection));
        }

        // Three spawners of 2 zombies each (zombiesGoal 6) within reach of the spawn points; the
        // right one is a side-scroller spawner that lowers the barrier once emptied.
        static void Spawners(Transform botZone)
        {
            GameObject barrier = Make.Obj("barrier", null, new Vector3(16f, 2f, 0f), typeof(BoxCollider), typeof(ZSpawnerBarrier));
            barrier.GetComponent<BoxCollider>().isTrigger = true;
            barrier.GetComponent<BoxCollider>().size = new Vector3(1f, 4f, 20f);
            barrier.GetComponent<ZSpawnerBarrier>().spawnersTotalEmpty = 1;

            var zombies = new Transform[ZombieNames.Length];
            for (int i = 0; i < zombies.Length; i++)
            {
                var prefab = Resources.Load(ZombieNames[i]) as GameObject;
                zombies[i] = prefab != null ? prefab.transform : null;
            }

            Vector3[] places = { new Vector3(-10f, 0f, 12f), new Vector3(0f, 0f, 16f), new Vector3(10f, 0f, 12f) };
            for (int i = 0; i < places.Length; i++)
            {
                var z = Make.Obj("ZSpawner" + i, null, places[i], typeof(ZSpawner)).GetComponent<ZSpawner>();
                z.zombies = zombies;
                z.spawnLimit = 2;
                z.activationRadius = 30f;
                if (i == 2)
                {
                    z.SideScroller = true;
                    z.barrier = barrier.GetComponent<ZSpawnerBarrier>();
                }
            }

            // The bot stands behind the spawn points facing them (+z), within its 20-unit radar.
            if (botZone != null)
            {
                var bot = Make.Obj("BotSpawner", botZone, typeof(ZSpawner)).GetComponent<ZSpawner>();
                bot.transform.position = new Vector3(0f, 0f, -12f);
                bot.zombies = zombies;
                bot.spawnHumanBot = true;
            }
        }

        // Pickups on the path: a trigger child tagged weaponLut; taking it destroys its parent.
        static void Loot()
        {
            LootItem("Loot_Shotgun", new Vector3(-9f, 0f, 0f), 0, "shotgun", 3);
            LootItem("Loot_Ammo", new Vector3(9f, 0f, 0f), 1, "none", -1);
            LootItem("Loot_Medkit", new Vector3(-14f, 0f, 0f), 2, "none", -1);
            LootItem("Loot_Armor", new Vector3(13f, 0f, 0f), 3, "none", -1);
        }

        static void LootItem(string name, Vector3 position, int type, string weapon, int number)
        {
            GameObject root = Make.Obj(name, null, position, typeof(MeshRenderer));
            GameObject trigger = Make.Obj("LutTrigger", root.transform, new Vector3(0f, 0.5f, 0f), typeof(SphereCollider), typeof(LutWeapon));
            trigger.tag = "weaponLut";
            trigger.GetComponent<SphereCollider>().isTrigger = true;
            trigger.GetComponent<SphereCollider>().radius = 1f;
            var lut = trigger.GetComponent<LutWeapon>();
            lut.lutType = type;
            lut.weaponName = weapon;
            lut.slot = number;
            lut.lutAmount = 25f;
        }

        // The far border facing the player (forward is -z) creeps closer: the proximity warning
        // strip in front of it, the dead zone behind it.
        static void MapBorder()
        {
            GameObject border = Make.Obj("MapBorder", null, new Vector3(0f, 0f, 40f), typeof(MapBorderMove));
            border.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            border.GetComponent<MapBorderMove>().travelAmount = 20f;
            border.GetComponent<MapBorderMove>().travelSpeed = 0.1f;
            Limiter("proximity", border.transform, new Vector3(0f, 5f, 5f), new Vector3(200f, 10f, 10f));
            Limiter("deadzone", border.transform, new Vector3(0f, 5f, -10f), new Vector3(200f, 10f, 20f));
        }

        static void Limiter(string name, Transform parent, Vector3 localPosition, Vector3 size)
        {
            GameObject go = Make.Obj(name, parent, localPosition, typeof(BoxCollider));
            go.tag = "limiterTrig";
            go.GetComponent<BoxCollider>().isTrigger = true;
            go.GetComponent<BoxCollider>().size = size;
        }

        // The radar on its own screen canvas: the dial turns, its marker rises with the zombies
        // ahead of the main camera, the screen flickers through 4 sprites.
        static void Radar()
        {
            Transform canvas = Make.Ui("RadarCanvas", null).transform;
            var radar = Make.Ui("Radar", canvas).AddComponent<radarProcessing>();
            Image screen = Make.Image("RadarScreen", radar.transform);
            var anim = screen.gameObject.AddComponent<radarAnim>();
            anim.sprites = new Sprite[4];
            for (int i = 0; i < 4; i++) anim.sprites[i] = Make.Sprite("radar" + i);
            radar.zombieMarkers = new[] { anim };
            radar.radar = Make.Ui("RadarDial", radar.transform).transform;
            radar.marker = (RectTransform)Make.Image("RadarMarker", radar.radar).transform;
        }

        static void SmallBehaviours()
        {
            GameObject fire = Make.Obj("FireLight", null, new Vector3(-6f, 1f, 8f), typeof(Light), typeof(LightPulsation));
            fire.GetComponent<Light>().range = 8f;
            fire.GetComponent<LightPulsation>().pulseGain = 0.1f;

            // Lit only on night maps (LevelManager.isNight).
            Make.Obj("NightLamp", null, new Vector3(6f, 3f, 8f), typeof(Light), typeof(LighterEnable));

            var rotator = Make.Obj("RandomRotator", null, new Vector3(0f, 1f, 8f), typeof(MeshRenderer), typeof(FPSRandomRotateAngle)).GetComponent<FPSRandomRotateAngle>();
            rotator.RotateY = true;
            rotator.RotateZ = false;
            rotator.period = 1f;

            Make.Obj("BloodSplat", null, new Vector3(2f, 0.01f, 2f), typeof(MeshRenderer), typeof(SelfDestroy));

            var loader = Make.Obj("AsyncLoader", null, typeof(AsyncLoader)).GetComponent<AsyncLoader>();
            loader.prefabsToLoad = new[]
            {
                Make.Prefab("Crate", go => go.transform.position = new Vector3(-3f, 0.5f, 6f), typeof(MeshRenderer), typeof(BoxCollider)).transform,
                Make.Prefab("Barrel", go => go.transform.position = new Vector3(3f, 0.5f, 6f), typeof(MeshRenderer), typeof(BoxCollider)).transform,
            };
        }
    }
}
