// The player prefab, registered as Mult_MainPlayerLocal_S, _M and _F: PlayerSpawn spawns the local
// human from it, a ZSpawner with spawnHumanBot an AI copy (isAI). The root holds the input, movement,
// weapons, health, perks and AI; PlayerModel the animated body (CharacterController, pickups, the ten
// guns in its right hand); HUD the screen: texts, sliders, touch pads, buttons and the perk panel.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Make = Example.Build;

namespace Example
{
    public static class PlayerPrefab
    {
        // The ten guns, indexed as Constants.WeaponsClass.wConf (names must match its entries).
        static readonly string[] WeaponNames = { "sniper", "minigun", "flamer", "shotgun", "rifle", "pp90", "revolver", "pistole", "desert", "trusty44" };

        public static GameObject Build(string name)
        {
            return Make.Prefab(name, Fill);
        }

        static void Fill(GameObject root)
        {
            int playerLayer = LayerMask.NameToLayer("Player");
            int shootable = LayerMask.GetMask("Default", "Water", "Player", "Enemy");
            root.layer = playerLayer;
            root.AddComponent<PhotonView>();
            var input = root.AddComponent<ZPlayerInput>();
            var pm = root.AddComponent<PlayerMovement>();
            var wm = root.AddComponent<WeaponManager>();
            var attack = root.AddComponent<AttackHandler>();
            var perks = root.AddComponent<PerksProcessor>();
            root.AddComponent<PerksRPC>();
            var ai = root.AddComponent<AIProcessor>();
            var sfx = root.AddComponent<CameraSFXProcessor>();
            AudioSource hurt = root.AddComponent<AudioSource>();
            hurt.playOnAwake = false;

            // ------------------------------------------------ the body
            GameObject model = Make.Obj("PlayerModel", root.transform, typeof(Animator), typeof(PlayerAnimIK),
                typeof(CharacterController), typeof(NavMeshObstacle), typeof(AudioSource), typeof(LutPickup));
            model.tag = "Player";
            model.layer = playerLayer;
            Transform body = model.transform;
            var anim = model.GetComponent<Animator>();
            anim.layerNames = new[] { "Base Layer", "UpperBody", "Shoot", "Reload" };
            // The walk blend tree's root motion: right by Horizontal, forward by Vertical, at 1.5 m/s.
            anim.rootVelocity = a => new Vector3(a.GetFloat("Horizontal"), 0f, a.GetFloat("Vertical")) * 1.5f;
            var cc = model.GetComponent<CharacterController>();
            cc.center = new Vector3(0f, 0.9f, 0f);
            cc.radius = 0.4f;
            cc.height = 1.8f;
            model.GetComponent<AudioSource>().playOnAwake = false;
            var pickup = model.GetComponent<LutPickup>();
            pickup.pickupClip = Make.Clip("pickup");

            // Skins: RPC_SetSkin puts material [0..4] of each group on its meshes.
            string faction = root.name.Substring(root.name.Length - 1);
            pm.SkinGroup1 = new[] { Make.Obj("Body", body, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>() };
            pm.SkinGroup2 = new[] { Make.Obj("Head", body, new Vector3(0f, 1.6f, 0f), typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>() };
            pm.MatGroup1 = new Material[5];
            pm.MatGroup2 = new Material[5];
            for (int i = 0; i < 5; i++)
            {
                pm.MatGroup1[i] = Make.Material("body_" + faction + i);
                pm.MatGroup2[i] = Make.Material("head_" + faction + i);
            }
            // The goggles glow with the active perk (PerksProcessor sets their emission).
            var goggles = Make.Obj("Goggles", body, new Vector3(0f, 1.65f, 0.1f), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            goggles.sharedMaterial = Make.Material("goggles_" + faction);

            // Sprinting turns on the hull trigger: it knocks back the zombies it runs into.
            GameObject hull = Make.Obj("HullTrigger", body, typeof(BoxCollider), typeof(BullHandler));
            hull.tag = "Player";
            hull.layer = playerLayer;
            var hullBox = hull.GetComponent<BoxCollider>();
            hullBox.isTrigger = true;
            hullBox.center = new Vector3(0f, 1f, 0.5f);
            hullBox.size = new Vector3(0.8f, 1.6f, 0.6f);

            // The bot (ZSpawner spawns _M or _F; players spawn as _S) has its CharacterController
            // turned off by AIProcessor: its body's hit box is what shots and its own radar meet.
            if (faction != "S")
            {
                GameObject hitbox = Make.Obj("Hitbox", body, typeof(CapsuleCollider));
                hitbox.tag = "Player";
                hitbox.layer = playerLayer;
                var capsule = hitbox.GetComponent<CapsuleCollider>();
                capsule.center = new Vector3(0f, 0.9f, 0f);
                capsule.radius = 0.4f;
                capsule.height = 1.8f;
            }

            // The kicking leg: the foot's trigger hits the zombie part it enters, from the hips
            // (ZKickHandler takes the bone three up as the source).
            Transform hips = Make.Obj("Hips", body, new Vector3(0f, 1f, 0f)).transform;
            Transform upLeg = Make.Obj("RightUpLeg", hips, new Vector3(0.12f, -0.05f, 0f)).transform;
            Transform leg = Make.Obj("RightLeg", upLeg, new Vector3(0f, -0.45f, 0f)).transform;
            GameObject foot = Make.Obj("RightFoot", leg, new Vector3(0f, -0.4f, 0.1f), typeof(SphereCollider), typeof(ZKickHandler));
            foot.layer = LayerMask.NameToLayer("Ignore Raycast");
            foot.GetComponent<SphereCollider>().isTrigger = true;
            foot.GetComponent<SphereCollider>().radius = 0.12f;
            // The 0.8 s kick: the foot reaches 1.1 m forward at knee height, into a zombie in front, and back.
            anim.AddTransition("IsMelee", "Melee", 0.8f);
            anim.AddSwing("IsMelee", foot.transform, new Vector3(0f, 0.3f, 1.1f), 0.8f);

            pm.animatorObj = body;
            pm.fpsCam = Make.Obj("FpsCam", body, new Vector3(0f, 1.7f, 0.15f)).transform;
            pm.fpsCamAiming = Make.Obj("FpsCamAiming", body, new Vector3(0.1f, 1.6f, 0.3f)).transform;
            pm.fpsCamSprint = Make.Obj("FpsCamSprint", body, new Vector3(0f, 1.6f, 0.2f)).transform;
            pm.commonRaycaster = Make.Obj("CommonRaycaster", body, new Vector3(0f, 1.4f, 0f)).transform;
            pm.meleeCam = Make.Obj("MeleeCam", body, new Vector3(1.5f, 1.6f, -1.5f)).transform;
            pm.IKPivot = Make.Obj("IKPivot", body, new Vector3(0f, 1.4f, 0f)).transform;
            pm.LHandIK = Make.Obj("LHandIK", pm.IKPivot, new Vector3(-0.1f, 0f, 0.5f)).transform;
            pm.RHandIK = Make.Obj("RHandIK", pm.IKPivot, new Vector3(0.2f, -0.1f, 0.3f)).transform;
            Transform hand = Make.Obj("RightHand", body, new Vector3(0.3f, 1.3f, 0.5f)).transform;
            // Outside the CharacterController, so the grenade leaves the hand freely.
            pm.grenadeSpawnPoint = Make.Obj("GrenadeSpawnPoint", body, new Vector3(0.3f, 1.5f, 0.7f)).transform;

            // The flashlight: lit on night maps (LevelManager sets LighterEnable.isEnabled).
            Make.Obj("Flashlight", body, new Vector3(0f, 1.5f, 0.3f), typeof(Light), typeof(LighterEnable));

            // The world-space bars shown over AI and remote players.
            GameObject bars = Make.Ui("HealthBars", body);
            bars.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            attack.canvas2 = bars.transform;
            attack.healthBar = Make.Slider("HealthBar", bars.transform);
            attack.armorBar = Make.Slider("ArmorBar", bars.transform);
            bars.SetActive(false);

            // ------------------------------------------------ camera rig and aim
            pm.gimbalPivot = Make.Obj("GimbalPivot", root.transform, new Vector3(0f, 1.4f, 0f)).transform;
            pm.camDefSideLocalPos = new Vector3(7f, 1f, 1.5f);
            pm.camDefTPSLocalPos = new Vector3(0.7f, 0.3f, -2.5f);
            pm.camDefFpsLocalPos = new Vector3(0f, 0.2f, 0.2f);
            pm.camAimingOffset = new Vector3(0.5f, 0.2f, -1.2f);
            pm.camZoomGain = new Vector3(1f, 1f, 1f);
            pm.camFpsOffset = new Vector3(0f, 0.1f, 0.1f);
            pm.cameraHolder = Make.Obj("CameraHolder", pm.gimbalPivot, pm.camDefTPSLocalPos).transform;
            pm.aimTarget = Make.Obj("AimTarget", root.transform, new Vector3(0f, 1.4f, 20f)).transform;
            pm.crosshair = Make.Obj("Crosshair", root.transform, typeof(MeshRenderer)).transform;
            pm.lasercrosshair = Make.Obj("LaserCrosshair", root.transform, typeof(MeshRenderer)).transform;
            pm.lm = shootable;
            pm.vignetteAmount = 0.3f;
            pm.hideSkins = new Transform[0];

            // ------------------------------------------------ grenade, blood and hit effects
            // The blast reaches zombies only: with "Player" in its layers the thrower, always within
            // the 10 m radius of where the grenade lands, would lose about half his health.
            pm.grenade = Grenade("Grenade", LayerMask.GetMask("Water", "Enemy"), false, 10f).transform;
            attack.Bloods = new Transform[6];
            for (int i = 0; i < 6; i++) attack.Bloods[i] = Fx("Blood" + i);
            attack.hurtSource = hurt;
            attack.hurtSounds = Make.Clips("hurt", 3);
            attack.deathSounds = Make.Clips("death", 2);
            attack.ac = anim;
            attack.hullTrigger = hullBox;
            HitEffects hits = new HitEffects();

            // ------------------------------------------------ the guns, in the right hand
            wm.weapons = new Transform[10];
            wm.weaponPrefabs = new Transform[10];
            for (int i = 0; i < 10; i++)
            {
                wm.weapons[i] = Weapon(i, hand, pm.aimTarget, shootable, hits);
                wm.weaponPrefabs[i] = Drop(i);
            }

            // ------------------------------------------------ the HUD
            GameObject hud = Make.Ui("HUD", root.transform, typeof(HUDProcessing));
            var hp = hud.GetComponent<HUDProcessing>();
            // Hidden on remote and AI copies; the perk meter stays outside it (PerksProcessor keeps
            // writing its text).
            Transform panel = Make.Ui("HudPanel", hud.transform).transform;
            hp.ammoText = Make.Text("AmmoText", panel);
            hp.cartridgesText = Make.Text("CartridgesText", panel);
            hp.grenadesText = Make.Text("GrenadesText", panel);
            hp.fragsText = Make.Text("FragsText", panel);
            hp.objectiveText = Make.Text("ObjectiveText", panel);
            hp.healthSlider = Make.Slider("HealthSlider", panel);
            hp.armorSlider = Make.Slider("ArmorSlider", panel);
            hp.deadzoneAlarm = Make.Ui("DeadzoneAlarm", panel).transform;
            hp.deadzoneText = Make.Text("DeadzoneText", hp.deadzoneAlarm, "10");
            hp.proximityAlarm = Make.Ui("ProximityAlarm", panel).transform;
            pickup.mustClearWarning = Make.Ui("MustClearWarning", panel).transform;
            pm.pl_crosshair = Make.Image("AimCrosshair", panel).transform;

            // Touch pads: left moves (a quick swipe down switches weapons), right aims.
            input.leftTP_back = Pad("LeftPad", panel, new Vector3(300f, 250f, 0f));
            input.leftTP_thumb = Pad("LeftThumb", input.leftTP_back, Vector3.zero);
            input.rightTP_back = Pad("RightPad", panel, new Vector3(1620f, 250f, 0f));
            input.rightTP_thumb = Pad("RightThumb", input.rightTP_back, Vector3.zero);
            input.fireRateSwitchSound = Make.Clip("fireRateSwitch");

            var buttons = hud.AddComponent<PlayerButtons>();
            buttons.input = input;
            buttons.perks = perks;
            buttons.fire = Make.Button("FireButton", panel);
            buttons.grenade = Make.Button("GrenadeButton", panel);
            buttons.melee = Make.Button("MeleeButton", panel);
            buttons.weapon = Make.Button("WeaponButton", panel);
            buttons.perksButton = Make.Button("PerksButton", panel);

            // Perks: the meter charges to READY, the panel (open while time is slowed) holds one
            // button per perk in PerksProcessor's order.
            perks.perkCircle = Make.Ui("PerkCircle", hud.transform).AddComponent<UICircle>();
            Make.Text("PerkPercent", perks.perkCircle.transform, "0%");
            perks.perkReady = Make.Ui("PerkReady", panel).transform;
            perks.perksPanel = Make.Ui("PerksPanel", panel).transform;
            string[] perkNames = { "RedeemerButton", "AllAmmoButton", "FearButton", "AirstrikeButton", "FireBulletsButton", "UndeadButton" };
            perks.perkButtons = new Button[6];
            for (int i = 0; i < 6; i++) perks.perkButtons[i] = Make.Button(perkNames[i], perks.perksPanel);
            perks.perksPanel.gameObject.SetActive(false);
            perks.aimObject = pm.aimTarget;
            perks.player = body;
            perks.ggRenderer = goggles;
            perks.crosshair = pm.crosshair.GetComponent<MeshRenderer>();
            perks.airStrikePrefab = Airstrike();
            perks.redeemerRocketPrefab = Make.Prefab("RedeemerRocket", go =>
            {
                var ps = go.AddComponent<ParticleSystem>();
                var collision = ps.collision;
                collision.enabled = true;
                // Its particles fall the 30 m and more from where it appears to the aim point.
                var main = ps.main;
                main.startSpeed = 20f;
                main.startLifetime = 3f;
                go.AddComponent<RedeemerBomb>();
                go.AddComponent<MeshRenderer>();
            }).transform;
            perks.redeemerExplosionPrefab = Fx("RedeemerExplosion");
            perks.redeemerSound = Make.Clip("redeemer", 4f);
            perks.redeemerPre = Make.Clip("redeemerPre", 1.5f);
            perks.undeadClip = Make.Clip("undead");
            perks.fearClip = Make.Clip("fear");
            perks.allAmmoClip = Make.Clip("allAmmo");
            perks.fireAmmoClip = Make.Clip("fireAmmo");

            pm.multiplayerTurnOffObj = new[] { panel, pm.crosshair, pm.lasercrosshair };
            ai.animatorObj = body;
            sfx.camDirection = new Vector3(-1f, 0.5f, 1f);
            sfx.camDistance = 12f;
            sfx.aimTarget = pm.aimTarget;
            sfx.cameraAnchor = pm.cameraHolder;
        }

        // One gun: its shooting script with two audio sources and an ImpactHandler, the muzzle its
        // rays leave from, and the LHandIK grip WeaponManager puts the left hand on. Inactive until
        // WeaponManager shows it.
        static Transform Weapon(int id, Transform hand, Transform aimTarget, int shootable, HitEffects hits)
        {
            GameObject go = Make.Obj(WeaponNames[id], hand, typeof(AudioSource));
            Transform muzzle = Make.Obj("Muzzle", go.transform, new Vector3(0f, 0.05f, 0.45f)).transform;
            Make.Obj("LHandIK", go.transform, new Vector3(-0.05f, -0.05f, 0.25f));
            Make.Obj("Model", go.transform, typeof(MeshRenderer));
            go.GetComponent<AudioSource>().playOnAwake = false;

            if (id == 2)
            {
                // The flamer: fuel drains while Fire1 is held; its flame's collision ray ignites zombies.
                var flamer = go.AddComponent<FirethrowerShooting>();
                var ps = muzzle.gameObject.AddComponent<ParticleSystem>();
                var emission = ps.emission;
                emission.enabled = false;
                var collision = ps.collision;
                collision.enabled = true;
                flamer.ps = ps;
                flamer.weaponSlot = 2;
                flamer.raycasterBullets = muzzle;
                flamer.aimTarget = aimTarget;
                flamer.ejectionSound = Make.Clip("flame", 2f);
                flamer.cartridges = flamer.defaultCartdidges = 3;
                flamer.ammoInCartidge = 40f;
                flamer.aimingOffset = new Vector3(0f, 0f, 0.3f);
                go.SetActive(false);
                return go.transform;
            }

            go.AddComponent<AudioSource>().playOnAwake = false;
            GunShootingBase gun;
            switch (id)
            {
                case 0: gun = go.AddComponent<SniperShooting>(); Gun(gun, 2, 50, 5, 4, 1.2f, 2.5f, 0f); gun.aimingFOV = 20f; break;
                case 1: gun = go.AddComponent<PP90Shooting>(); Gun(gun, 1, 556, 100, 3, 0.06f, 3f, 0.05f); break;
                case 3: gun = go.AddComponent<ShotgunShooting>(); Gun(gun, 2, 442, 6, 5, 0.8f, 2f, 0.08f); gun.reloadShot = Make.Clip("pump", 0.5f); break;
                case 4: gun = go.AddComponent<PP90Shooting>(); Gun(gun, 1, 556, 30, 4, 0.1f, 2f, 0.02f); break;
                case 5: gun = go.AddComponent<PP90Shooting>(); Gun(gun, 1, 380, 40, 4, 0.07f, 1.8f, 0.04f); break;
                case 6: gun = go.AddComponent<PistoleShooting>(); Gun(gun, 0, 38, 6, 6, 0.3f, 1.5f, 0f); gun.pistolNumber = 1; break;
                case 7: gun = go.AddComponent<PistoleShooting>(); Gun(gun, 0, 38, 12, 5, 0.3f, 1.5f, 0f); break;
                case 8: gun = go.AddComponent<PistoleShooting>(); Gun(gun, 0, 440, 7, 5, 0.3f, 1.5f, 0f); gun.pistolNumber = 2; break;
                default: gun = go.AddComponent<PistoleShooting>(); Gun(gun, 0, 44, 6, 5, 0.3f, 1.5f, 0f); gun.pistolNumber = 3; break;
            }
            var pp90 = gun as PP90Shooting;
            if (pp90 != null)
            {
                // The smoke at the muzzle, on while the trigger is held.
                pp90.poofSfx = Make.Obj("Poof", muzzle, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                var emission = pp90.poofSfx.emission;
                emission.enabled = false;
            }
            gun.raycasterBullets = muzzle;
            gun.aimTarget = aimTarget;
            gun.lmask = shootable;
            gun.muzzleFlash = Make.Prefab("MuzzleFlash_" + WeaponNames[id], f => Make.Obj("Flash", f.transform, typeof(ParticleSystem))).transform;
            gun.shootSounds = Make.Clips(WeaponNames[id] + "_shot", 2);
            gun.reloadLong = Make.Clip(WeaponNames[id] + "_reload", 1.5f);
            gun.aimingOffset = new Vector3(0f, 0f, 0.3f);
            hits.Fill(go.AddComponent<ImpactHandler>());
            go.SetActive(false);
            return go.transform;
        }

        static void Gun(GunShootingBase gun, int slot, int type, int ammo, int cartridges, float fireRate, float reloadTime, float precision)
        {
            gun.weaponSlot = slot;
            gun.weaponType = type;
            gun.ammoInCartidge = ammo;
            gun.cartridges = gun.defaultCartdidges = cartridges;
            gun.pickCartridges = 1;
            gun.fireRate = fireRate;
            gun.reloadTime = reloadTime;
            gun.weaponPrecision = precision;
        }

        // The hit effects and sounds every gun shares: one effect per surface material, effects[7]
        // for surfaces without one.
        class HitEffects
        {
            readonly ImpactHandler.ImpactInfo[] effects = new ImpactHandler.ImpactInfo[8];
            readonly Transform fire = Fx("FireBulletImpact"), spark = Fx("BulletSpark"), body = Fx("BulletBodyHit");
            readonly AudioClip[] metal = Make.Clips("metalImpact", 2), concrete = Make.Clips("concreteImpact", 2),
                mud = Make.Clips("mudImpact", 2), rock = Make.Clips("rockImpact", 2), wood = Make.Clips("woodImpact", 2);

            public HitEffects()
            {
                for (int i = 0; i < 8; i++)
                {
                    var m = (MaterialType.MaterialTypeEnum)Math.Min(i, (int)MaterialType.MaterialTypeEnum.Dirt);
                    effects[i] = new ImpactHandler.ImpactInfo { MaterialType = m, ImpactEffect = Fx(i < 7 ? "Impact_" + m : "Impact_Default").gameObject };
                }
            }

            public void Fill(ImpactHandler h)
            {
                h.effects = effects;
                h.fireBulletEffect = fire;
                h.bulletExplosion = spark;
                h.bulletBodyExplosion = body;
                h.metalImpact = metal;
                h.concreteImpact = concrete;
                h.mudImpact = mud;
                h.rockImpact = rock;
                h.woodImpact = wood;
            }
        }

        // A blank effect: a particle system the scripts place and destroy.
        static Transform Fx(string name)
        {
            return Make.Prefab(name, null, typeof(ParticleSystem)).transform;
        }

        // A timed grenade (4 s fuse) or a contact one; the blast reaches the roots of the colliders
        // on its layers within its radius.
        static GameObject Grenade(string name, int layers, bool contact, float radius)
        {
            return Make.Prefab(name, go => Bomb(go, layers, contact, radius));
        }

        static void Bomb(GameObject go, int layers, bool contact, float radius)
        {
            go.AddComponent<SphereCollider>().radius = 0.1f;
            go.AddComponent<Rigidbody>();
            go.AddComponent<MeshRenderer>();
            AudioSource blast = go.AddComponent<AudioSource>();
            blast.clip = Make.Clip("grenadeBlast", 2f);
            blast.playOnAwake = false;
            var g = go.AddComponent<GrenadeExplosion>();
            g.particleSfx = Fx("GrenadeBlast");
            g.lm = layers;
            g.radius = radius;
            g.contactExploder = contact;
        }

        // The airstrike perk: a cluster bomb 10 units over the player scatters six bomblets that
        // burst on contact, hurting zombies (layer Water) only.
        static Transform Airstrike()
        {
            return Make.Prefab("Airstrike", go =>
            {
                go.AddComponent<CasseteBomb>().IgnitionAnim = Fx("AirstrikeIgnition");
                for (int i = 0; i < 6; i++)
                {
                    float a = i * Mathf.PI / 3f;
                    GameObject b = Make.Obj("Bomblet" + i, go.transform, new Vector3(Mathf.Cos(a), -1f, Mathf.Sin(a)));
                    Bomb(b, LayerMask.GetMask("Water"), true, 6f);
                    b.GetComponent<Rigidbody>().mass = 4f;
                    b.GetComponent<GrenadeExplosion>().isArstrike = true;
                }
            }).transform;
        }

        // A gun lying on the ground: the weaponLut trigger child carries its config name and id.
        static Transform Drop(int id)
        {
            return Make.Prefab("Lut_" + WeaponNames[id], go =>
            {
                go.AddComponent<MeshRenderer>();
                GameObject trigger = Make.Obj("LutTrigger", go.transform, new Vector3(0f, 0.5f, 0f), typeof(SphereCollider), typeof(LutWeapon));
                trigger.tag = "weaponLut";
                trigger.GetComponent<SphereCollider>().isTrigger = true;
                trigger.GetComponent<SphereCollider>().radius = 1f;
                var lut = trigger.GetComponent<LutWeapon>();
                lut.lutType = 0;
                lut.weaponName = WeaponNames[id];
                lut.slot = id;
            }).transform;
        }

        static RectTransform Pad(string name, Transform parent, Vector3 position)
        {
            Image image = Make.Image(name, parent);
            image.transform.localPosition = position;
            return (RectTransform)image.transform;
        }
    }

    /// The HUD's buttons call the player they belong to. In Unity the prefab keeps these bindings
    /// in every copy; the stand-in's Instantiate drops listeners, so each copy binds its own when it
    /// wakes. The fire, grenade, melee and weapon buttons are pressed for a moment, as by a tap.
    public class PlayerButtons : MonoBehaviour
    {
        public ZPlayerInput input;
        public PerksProcessor perks;
        public Button fire, grenade, melee, weapon, perksButton;

        void Awake()
        {
            fire.onClick.AddListener(() => StartCoroutine(Tap(input.PrimaryFire)));
            grenade.onClick.AddListener(() => StartCoroutine(Tap(input.GrenadeThrow)));
            melee.onClick.AddListener(() => StartCoroutine(Tap(input.MeleeKick)));
            weapon.onClick.AddListener(() => StartCoroutine(Tap(down => input.updateButton("Weapon", down))));
            perksButton.onClick.AddListener(perks.PerkButtonPress);
            UnityAction[] uses = { perks.InitiateRedeemer, perks.InitiateAllAmmo, perks.InitiateFear, perks.InitiateAirstrike, perks.InitiateFireBullets, perks.InitiateUndead };
            for (int i = 0; i < uses.Length; i++) perks.perkButtons[i].onClick.AddListener(uses[i]);
        }

        // Real time: the tap lasts as long while the perk menu slows the game.
        IEnumerator Tap(Action<bool> press)
        {
            press(true);
            yield return new WaitForSecondsRealtime(0.1f);
            press(false);
        }
    }
}
