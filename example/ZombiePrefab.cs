// The zombie prefabs ZSpawner asks PhotonNetwork.Instantiate for (ZMan_mult_mob, ZFat_mult_mob,
// ZSoldier_mult_mob, ZWoman_mult_mob): the root with PhotonView, ZombieManager and
// ZombiePlayMakerAction; under it the ragdoll root "Body" (Animator, NavMeshAgent,
// RagdollControl_Lite) that walks, with the 16 bones ZombieManager.bodies names, the 22 part skins,
// the full skin, the loose *_Phys limbs, liver pieces, attack triggers on the palms, sound, shadow
// and flame; the navigation compass stays a child of the root.
using UnityEngine;
using UnityEngine.AI;

namespace Example
{
    public static class ZombiePrefab
    {
        // ZombieManager.bodies by index (0 head, 9/10 upper/lower torso, 11 hips): BloodSpurt tells
        // the parts apart by these names, so each must differ. A "Shoulder" is the upper arm (its hit
        // tears off the whole arm), an "Arm" the forearm (its hit tears off the palm half), a "Leg"
        // the lower leg.
        public static readonly string[] BodyNames =
        {
            "Head", "LeftArm", "LeftShoulder", "RightArm", "RightShoulder", "LeftLeg", "LeftUpLeg", "RightLeg",
            "RightUpLeg", "UpTorso", "LowTorso", "Hips", "LeftPalm", "LeftElbow", "RightPalm", "RightElbow",
        };

        // ZombieManager.bodySkins by index: 0 upper body, 1 neck stump (shown on a head shot), 2 head,
        // 11 belly, 12 torn belly (shown when the lower torso gives), 21 hips (shown on fire and death).
        public static readonly string[] SkinNames =
        {
            "UpBody_Skin", "Neck_Skin", "Head_Skin", "LeftShoulder_Skin", "LeftElbow_Skin", "LeftArm_Skin",
            "LeftPalm_Skin", "RightShoulder_Skin", "RightElbow_Skin", "RightArm_Skin", "RightPalm_Skin",
            "Belly_Skin", "BellyTorn_Skin", "LeftFoot_Skin", "LeftKnee_Skin", "LeftDownLeg_Skin",
            "LeftUpLeg_Skin", "RightFoot_Skin", "RightKnee_Skin", "RightDownLeg_Skin", "RightUpLeg_Skin", "Hips_Skin",
        };

        // ZombieManager.bloods by index: 0 torso exit spurt, 1 head spurt, 2 torso entry spurt,
        // 4 omni spurt, 5 stump flow, 6 light hit spurt, 8 trail blood (3 and 7 are not read).
        public static readonly string[] BloodNames =
        {
            "TorsoSpurtOut", "HeadSpurt", "TorsoSpurtIn", "BloodSplat", "OmniSpurt", "StumpFlow", "LiteSpurt", "BloodDrops", "TrailBlood",
        };

        static Transform[] bloods;
        static Transform ammoLut;

        public static GameObject Build(string name)
        {
            if (bloods == null) BuildShared();
            return Example.Build.Prefab(name, root => Fill(root, name), typeof(PhotonView), typeof(ZombieManager), typeof(ZombiePlayMakerAction));
        }

        // The blood effects and the ammo box, one set of prefabs for every zombie kind.
        static void BuildShared()
        {
            bloods = new Transform[BloodNames.Length];
            for (int i = 0; i < bloods.Length; i++) bloods[i] = Example.Build.Prefab(BloodNames[i], null).transform;

            // What GiveLut drops: a Rigidbody root; LutPickup reads the tagged trigger child and
            // destroys its parent.
            ammoLut = Example.Build.Prefab("AmmoLut", go =>
            {
                go.GetComponent<BoxCollider>().size = new Vector3(0.4f, 0.2f, 0.3f);
                GameObject trigger = Example.Build.Obj("AmmoLutTrigger", go.transform, typeof(BoxCollider), typeof(LutWeapon));
                trigger.tag = "weaponLut";
                trigger.GetComponent<BoxCollider>().isTrigger = true;
                trigger.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
                trigger.GetComponent<LutWeapon>().lutType = 1;
            }, typeof(Rigidbody), typeof(BoxCollider)).transform;
        }

        static void Fill(GameObject root, string name)
        {
            var zm = root.GetComponent<ZombieManager>();
            var ai = root.GetComponent<ZombiePlayMakerAction>();
            int noCollision = LayerMask.NameToLayer("noCollision");

            // The ragdoll root: the agent moves it, the animator and RagdollControl_Lite sit on it.
            GameObject bodyObj = Example.Build.Obj("Body", root.transform, typeof(Animator), typeof(NavMeshAgent), typeof(RagdollControl_Lite));
            Transform body = bodyObj.transform;
            var animator = bodyObj.GetComponent<Animator>();
            // The bump reaction BullHandler plays: leaving it clears a hit flag set meanwhile.
            animator.AddStateBehaviour("HitFrontal", new resetState());
            var agent = bodyObj.GetComponent<NavMeshAgent>();
            agent.speed = 1.5f;
            agent.stoppingDistance = 1.2f;
            zm.animator = animator;
            zm.navAgent = agent;
            // Set on fire, the zombie burns in a 6 s state; at its end animatorFireEnd stops the
            // animator, which ends DeathByFireWait when no burst came first.
            animator.AddTransition("FireAttack", "FireDeath", 6f);
            animator.AddStateBehaviour("FireDeath", new animatorFireEnd());
            zm.animVariants = new AnimatorOverrideController[3];
            for (int i = 0; i < 3; i++) zm.animVariants[i] = new AnimatorOverrideController { name = name + "_anim" + i };
            ai.ragdoll_root = body;
            ai.navCompass = Example.Build.Obj("NavCompass", root.transform).transform;
            Transform sensor = Example.Build.Obj("ForwardSensor", body, new Vector3(0f, 1.5f, 0.3f)).transform;
            ai.forwardSource = sensor;
            zm.forwardSensor = sensor;

            // The 16 bones, tagged Enemy on layer Water, kinematic until the ragdoll takes over.
            var b = new Transform[16];
            b[11] = Bone(BodyNames[11], body, new Vector3(0f, 1f, 0f));
            b[10] = Bone(BodyNames[10], b[11], new Vector3(0f, 0.2f, 0f));
            b[9] = Bone(BodyNames[9], b[10], new Vector3(0f, 0.25f, 0f));
            b[0] = Bone(BodyNames[0], b[9], new Vector3(0f, 0.35f, 0f));
            Box(b[11], new Vector3(0.42f, 0.26f, 0.26f), Vector3.zero);
            Box(b[10], new Vector3(0.42f, 0.26f, 0.26f), new Vector3(0f, 0.1f, 0f));
            Box(b[9], new Vector3(0.46f, 0.3f, 0.28f), new Vector3(0f, 0.12f, 0f));
            Sphere(b[0], 0.13f, new Vector3(0f, 0.08f, 0f));
            for (int side = 0; side < 2; side++)
            {
                string s = side == 0 ? "Left" : "Right";
                float x = side == 0 ? -1f : 1f;
                int shoulder = 2 + 2 * side, arm = 1 + 2 * side, palm = 12 + 2 * side, elbow = 13 + 2 * side;
                int upLeg = 6 + 2 * side, leg = 5 + 2 * side;

                // Arms held forward, as a zombie walks.
                b[shoulder] = Bone(BodyNames[shoulder], b[9], new Vector3(0.25f * x, 0.15f, 0f));
                b[elbow] = Bone(BodyNames[elbow], b[shoulder], new Vector3(0f, 0f, 0.28f));
                b[arm] = Bone(BodyNames[arm], b[shoulder], new Vector3(0f, 0f, 0.3f));
                b[palm] = Bone(BodyNames[palm], b[arm], new Vector3(0f, 0f, 0.27f));
                Box(b[shoulder], new Vector3(0.12f, 0.12f, 0.28f), new Vector3(0f, 0f, 0.14f));
                Sphere(b[elbow], 0.06f, Vector3.zero);
                Box(b[arm], new Vector3(0.1f, 0.1f, 0.26f), new Vector3(0f, 0f, 0.13f));
                Box(b[palm], new Vector3(0.08f, 0.04f, 0.16f), new Vector3(0f, 0f, 0.08f));

                // The hand's hit trigger: ZAttackTrigger hurts a Player-layer collider while "Attack" is set.
                // At rest it is held back by the body; the attack swings it 1 m forward and back each second.
                GameObject attack = Example.Build.Obj(s + "HandAttack", b[palm], new Vector3(0f, 0f, -0.25f), typeof(SphereCollider), typeof(ZAttackTrigger));
                animator.AddSwing("Attack", attack.transform, new Vector3(0f, 0f, 1f), 1f);
                attack.layer = LayerMask.NameToLayer("Ignore Raycast");
                attack.GetComponent<SphereCollider>().isTrigger = true;
                attack.GetComponent<SphereCollider>().radius = 0.25f;

                b[upLeg] = Bone(BodyNames[upLeg], b[11], new Vector3(0.12f * x, -0.05f, 0f));
                b[leg] = Bone(BodyNames[leg], b[upLeg], new Vector3(0f, -0.45f, 0f));
                Box(b[upLeg], new Vector3(0.16f, 0.45f, 0.16f), new Vector3(0f, -0.22f, 0f));
                Box(b[leg], new Vector3(0.12f, 0.45f, 0.12f), new Vector3(0f, -0.22f, 0f));

                // The loose pieces that come off (inactive until then): the forearm with its hand
                // (child 1, hidden when the palm is already gone), the palm, the lower leg.
                Transform elbowPhys = Phys(s + "Elbow_Phys", b[shoulder], new Vector3(0f, 0f, 0.28f), b[shoulder]);
                Example.Build.Obj("Forearm", elbowPhys, typeof(MeshRenderer));
                Example.Build.Obj("Hand", elbowPhys, new Vector3(0f, 0f, 0.26f), typeof(MeshRenderer));
                Transform palmPhys = Phys(s + "Palm_Phys", b[arm], new Vector3(0f, 0f, 0.27f), b[arm]);
                Transform downLegPhys = Phys(s + "DownLeg_Phys", b[upLeg], new Vector3(0f, -0.45f, 0f), null);
                if (side == 0) { zm.LeftElbow_Phys = elbowPhys; zm.LeftPalm_Phys = palmPhys; zm.LeftDownLeg_Phys = downLegPhys; }
                else { zm.RightElbow_Phys = elbowPhys; zm.RightPalm_Phys = palmPhys; zm.RightDownLeg_Phys = downLegPhys; }
            }
            zm.bodies = new Rigidbody[16];
            for (int i = 0; i < 16; i++) zm.bodies[i] = b[i].GetComponent<Rigidbody>();

            // Liver pieces in the belly: the first three stay attached, the rest fly off.
            zm.liver = new Transform[5];
            for (int i = 0; i < zm.liver.Length; i++)
            {
                GameObject piece = Example.Build.Obj("Liver" + i, b[10], new Vector3(0f, 0.05f, 0.1f), typeof(MeshRenderer));
                piece.layer = noCollision;
                if (i >= 3)
                {
                    piece.AddComponent<Rigidbody>();
                    piece.AddComponent<SphereCollider>().radius = 0.05f;
                }
                piece.SetActive(false);
                zm.liver[i] = piece.transform;
            }

            // Skins: one material for the part skins (ZombieManager copies and tints it), one for the
            // full skin that shows until the first real hit.
            Material partMat = Example.Build.Material(name + "_parts"), fullMat = Example.Build.Material(name + "_full");
            zm.bodySkins = new Transform[SkinNames.Length];
            for (int i = 0; i < SkinNames.Length; i++) zm.bodySkins[i] = Skin(SkinNames[i], body, Vector3.up, partMat).transform;
            // RagdollControl_Lite reads three renderers under the hips skin.
            Skin("Hips_Skin_Pants", zm.bodySkins[21], Vector3.zero, partMat);
            Skin("Hips_Skin_Belt", zm.bodySkins[21], Vector3.zero, partMat);
            bodyObj.GetComponent<RagdollControl_Lite>().ragdollRendererHips = zm.bodySkins[21].GetComponent<SkinnedMeshRenderer>();
            GameObject full = Skin("FullSkin", body, Vector3.up, fullMat);
            full.AddComponent<ZVisibilityDetect>();
            Skin("FullSkin_Head", full.transform, new Vector3(0f, 0.75f, 0f), fullMat);
            zm.fullSkin = full.transform;
            zm.hair_Skin = Skin("Hair_Skin", b[0], new Vector3(0f, 0.15f, 0f), fullMat).transform;

            GameObject head = Example.Build.Obj("HeadSound", b[0], typeof(AudioSource));
            head.GetComponent<AudioSource>().playOnAwake = false;
            head.GetComponent<AudioSource>().spatialBlend = 1f;
            zm.headForSound = head.transform;
            zm.fs_shadow = Example.Build.Obj("Shadow", body, typeof(FS_ShadowSimple)).GetComponent<FS_ShadowSimple>();
            GameObject flame = Example.Build.Obj("Flame", b[10], typeof(ParticleSystem));
            flame.SetActive(false);
            zm.flame = flame.transform;

            zm.bloods = bloods;
            zm.ammoLut = ammoLut;
            zm.fleshImpact = Example.Build.Clips(name + "_flesh", 6);
            zm.idleSFX = Example.Build.Clips(name + "_idle", 3);
            zm.attackSFX = Example.Build.Clips(name + "_attack", 3);
            zm.pursuitSFX = Example.Build.Clips(name + "_walk", 3);
            zm.rageSFX = Example.Build.Clips(name + "_sprint", 2);
            zm.hurtSFX = Example.Build.Clips(name + "_hurt", 3);
            zm.onFireSFX = Example.Build.Clips(name + "_fire", 2);
        }

        // A body part: tagged Enemy on layer Water, a kinematic Rigidbody, and the flame trigger that
        // passes a flamethrower hit up to ZombieManager.
        static Transform Bone(string name, Transform parent, Vector3 localPosition)
        {
            GameObject go = Example.Build.Obj(name, parent, localPosition, typeof(Rigidbody), typeof(FirethrowerAttackTrigger));
            go.tag = "Enemy";
            go.layer = LayerMask.NameToLayer("Water");
            go.GetComponent<Rigidbody>().isKinematic = true;
            return go.transform;
        }

        static void Box(Transform bone, Vector3 size, Vector3 center)
        {
            var c = bone.gameObject.AddComponent<BoxCollider>();
            c.size = size;
            c.center = center;
        }

        static void Sphere(Transform bone, float radius, Vector3 center)
        {
            var c = bone.gameObject.AddComponent<SphereCollider>();
            c.radius = radius;
            c.center = center;
        }

        // A loose limb piece, inactive until torn off; jointed to the bone it hangs from, if any.
        static Transform Phys(string name, Transform parent, Vector3 localPosition, Transform jointTo)
        {
            GameObject go = Example.Build.Obj(name, parent, localPosition, typeof(Rigidbody), typeof(BoxCollider));
            go.layer = LayerMask.NameToLayer("noCollision");
            go.GetComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.26f);
            if (jointTo != null)
            {
                var joint = go.AddComponent<ConfigurableJoint>();
                joint.connectedBody = jointTo.GetComponent<Rigidbody>();
                joint.angularXMotion = ConfigurableJointMotion.Limited;
                joint.angularYMotion = ConfigurableJointMotion.Limited;
                joint.angularZMotion = ConfigurableJointMotion.Limited;
            }
            go.SetActive(false);
            return go.transform;
        }

        static GameObject Skin(string name, Transform parent, Vector3 localPosition, Material material)
        {
            GameObject go = Example.Build.Obj(name, parent, localPosition, typeof(SkinnedMeshRenderer));
            go.GetComponent<SkinnedMeshRenderer>().sharedMaterial = material;
            return go;
        }
    }
}
