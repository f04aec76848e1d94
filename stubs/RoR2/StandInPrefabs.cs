// Stand-in for RoR2 (absent here): builds the game prefabs that the code loads by key (bodies, masters, displays, effects), as plain marked assets, and the game's survivor entries for them.
using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace RoR2
{
    public static partial class StandInPrefabs
    {
        private static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();
        private static readonly List<EffectDef> gameEffects = new List<EffectDef>();
        public static IEnumerable<EffectDef> StandInGameEffects => gameEffects;

        // Humanoid model children (name, parent, local position) for a ~2.4 m tall model whose origin is at the feet.
        private static readonly (string name, string parent, Vector3 pos)[] modelChildren =
        {
            ("Base", null, new Vector3(0f, 1.0f, 0f)), ("Pelvis", "Base", new Vector3(0f, 0f, 0f)), ("Stomach", "Base", new Vector3(0f, 0.25f, 0f)),
            ("Chest", "Stomach", new Vector3(0f, 0.3f, 0f)), ("Neck", "Chest", new Vector3(0f, 0.3f, 0f)), ("Head", "Neck", new Vector3(0f, 0.15f, 0f)),
            ("ClavicleL", "Chest", new Vector3(-0.1f, 0.2f, 0f)), ("ClavicleR", "Chest", new Vector3(0.1f, 0.2f, 0f)),
            ("UpperArmL", "ClavicleL", new Vector3(-0.15f, 0f, 0f)), ("UpperArmR", "ClavicleR", new Vector3(0.15f, 0f, 0f)),
            ("LowerArmL", "UpperArmL", new Vector3(-0.3f, 0f, 0f)), ("LowerArmR", "UpperArmR", new Vector3(0.3f, 0f, 0f)),
            ("HandL", "LowerArmL", new Vector3(-0.25f, 0f, 0f)), ("HandR", "LowerArmR", new Vector3(0.25f, 0f, 0f)),
            ("Finger22R", "HandR", new Vector3(0.08f, 0f, 0.02f)), ("Finger42R", "HandR", new Vector3(0.08f, 0f, -0.02f)),
            ("ThighL", "Pelvis", new Vector3(-0.12f, -0.05f, 0f)), ("ThighR", "Pelvis", new Vector3(0.12f, -0.05f, 0f)),
            ("CalfL", "ThighL", new Vector3(0f, -0.45f, 0f)), ("CalfR", "ThighR", new Vector3(0f, -0.45f, 0f)),
            ("FootL", "CalfL", new Vector3(0f, -0.45f, 0.05f)), ("FootR", "CalfR", new Vector3(0f, -0.45f, 0.05f)),
            ("SwordBase", "HandR", new Vector3(0.05f, 0f, 0f)), ("SwordEnd", "SwordBase", new Vector3(0f, 0f, 1.2f)),
            ("MuzzleHandR", "HandR", new Vector3(0.1f, 0f, 0f)), ("GroundLight", null, new Vector3(0f, 0f, 0f)),
        };

        public static bool TryBuild(string key, Type type, out UnityEngine.Object asset)
        {
            asset = null;
            if (string.IsNullOrEmpty(key)) return false;
            string file = key.Substring(key.LastIndexOf('/') + 1);
            if (file.EndsWith(".prefab")) file = file.Substring(0, file.Length - ".prefab".Length);
            bool legacy = key.StartsWith("Prefabs/");
            GameObject prefab = null;
            if (file.EndsWith("Body") && (key.EndsWith(".prefab") || key.StartsWith("Prefabs/CharacterBodies/"))) prefab = Body(file);
            else if (file.EndsWith("Master") && (key.EndsWith(".prefab") || key.StartsWith("Prefabs/CharacterMasters/"))) prefab = Master(file);
            else if (file.EndsWith("Display") && (key.EndsWith(".prefab") || key.StartsWith("Prefabs/CharacterDisplays/"))) prefab = Display(file);
            else if (!legacy && key.EndsWith(".asset") && file.StartsWith("idrs")) return TryItemDisplayRuleSet(file, type, out asset);
            else if (!legacy && key.EndsWith(".prefab") && file == "MeteorStorm") prefab = MeteorStorm();
            else if (!legacy && key.EndsWith(".prefab") && (file == "GrandParentSun" || file == "GrandparentGravSphereGhost")) prefab = Sphere(file);
            else if (IsEffectKey(key, file, legacy)) prefab = Effect(file);
            if (!prefab) return false;
            if (type == null || type == typeof(GameObject) || type == typeof(UnityEngine.Object)) { asset = prefab; return true; }
            if (typeof(Component).IsAssignableFrom(type)) { asset = prefab.GetComponent(type); return asset; }
            return false;
        }

        public static CharacterBody BodyPrefab(string bodyName) => Body(bodyName).GetComponent<CharacterBody>();

        // A game survivor's entry: its body and display prefabs and its name token.
        public static SurvivorDef Survivor(string survivorName)
        {
            var def = ScriptableObject.CreateInstance<SurvivorDef>();
            def.cachedName = survivorName;
            def.bodyPrefab = Body(survivorName + "Body");
            def.displayPrefab = Display(survivorName + "Display");
            def.displayNameToken = survivorName.ToUpperInvariant() + "_BODY_NAME";
            return def;
        }

        private static bool TryItemDisplayRuleSet(string file, Type type, out UnityEngine.Object asset)
        {
            asset = null;
            if (type != null && !type.IsAssignableFrom(typeof(ItemDisplayRuleSet))) return false;
            var set = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            set.name = file;
            var groups = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            string[] children = { "Head", "Chest", "Stomach", "HandR", "ThighL", "Base" };
            int i = 0;
            foreach (var item in ItemCatalog.allItemDefs)
            {
                if (item.hidden || item.tier == ItemTier.NoTier) continue;
                groups.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = item,
                    displayRuleGroup = new DisplayRuleGroup { rules = new[] { new ItemDisplayRule
                    {
                        // Items take the six attach points in turn and all share one offset and
                        // scale; the game gives each character its own rule for each item.
                        ruleType = ItemDisplayRuleType.ParentedPrefab, childName = children[i++ % children.Length],
                        localPos = new Vector3(0f, 0.1f, 0f), localAngles = Vector3.zero, localScale = Vector3.one * 0.3f,
                    } } },
                });
            }
            set.keyAssetRuleGroups = groups.ToArray();
            set.GenerateRuntimeValues();
            asset = set;
            return true;
        }

        private static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        private static string BaseName(string name, string suffix) => name.Substring(0, name.Length - suffix.Length);

        private static GameObject Body(string bodyName)
        {
            if (cache.TryGetValue(bodyName, out var cached) && cached) return cached;
            var root = new GameObject(bodyName);
            StandIn.MarkAsset(root);
            cache[bodyName] = root;
            string baseName = BaseName(bodyName, "Body");

            root.AddComponent<NetworkIdentity>();
            var capsule = root.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 2f;
            capsule.direction = 1;
            var kcc = root.AddComponent<KinematicCharacterMotor>();
            kcc.Capsule = capsule;
            kcc.CapsuleRadius = capsule.radius;
            kcc.CapsuleHeight = capsule.height;

            var body = root.AddComponent<CharacterBody>();
            body.baseNameToken = baseName.ToUpperInvariant() + "_BODY_NAME";
            body.subtitleNameToken = baseName.ToUpperInvariant() + "_BODY_SUBTITLE";
            body.bodyColor = new Color(0.42f, 0.82f, 0.94f);
            body.hullClassification = HullClassification.Human;
            body.bodyFlags = CharacterBody.BodyFlags.None;
            // Every body gets these figures, which are the game's Mercenary numbers (110 health
            // plus 33 a level, 12 damage plus 2.4, 20 armor); other characters have their own
            // stats in the game.
            body.baseMaxHealth = 110f; body.levelMaxHealth = 33f;
            body.baseRegen = 1f; body.levelRegen = 0.2f;
            body.baseMaxShield = 0f; body.levelMaxShield = 0f;
            body.baseMoveSpeed = 7f; body.levelMoveSpeed = 0f;
            body.baseAcceleration = 110f;
            body.baseJumpPower = 15f; body.levelJumpPower = 0f;
            body.baseDamage = 12f; body.levelDamage = 2.4f;
            body.baseAttackSpeed = 1f; body.levelAttackSpeed = 0f;
            body.baseCrit = 1f; body.levelCrit = 0f;
            body.baseArmor = 20f; body.levelArmor = 0f;
            body.baseJumpCount = baseName == "Merc" ? 2 : 1;
            body.sprintingSpeedMultiplier = 1.45f;
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));

            var aimOrigin = Child(root.transform, "AimOrigin");
            aimOrigin.transform.localPosition = new Vector3(0f, 0.7f, 0f);
            body.aimOriginTransform = aimOrigin.transform;
            var cameraPivot = Child(root.transform, "CameraPivot");
            cameraPivot.transform.localPosition = new Vector3(0f, 0.7f, 0f);

            root.AddComponent<HealthComponent>();
            root.AddComponent<TeamComponent>();
            var inputBank = root.AddComponent<InputBankTest>();
            root.AddComponent<CharacterMotor>();
            var direction = root.AddComponent<CharacterDirection>();
            root.AddComponent<EquipmentSlot>();
            root.AddComponent<CharacterNetworkTransform>();

            var bodyMachine = root.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weaponMachine = root.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            var networkMachine = root.AddComponent<NetworkStateMachine>();
            networkMachine.stateMachines = new[] { bodyMachine, weaponMachine };

            var skillLocator = root.AddComponent<SkillLocator>();
            // Every body's primary is the Mercenary's GroundLight2 swing and its other slots only
            // idle; in the game each survivor has its own skills.
            skillLocator.primary = Skill(root, baseName, "Primary", typeof(EntityStates.Merc.Weapon.GroundLight2), "Weapon");
            skillLocator.secondary = Skill(root, baseName, "Secondary", typeof(Idle), "Weapon");
            skillLocator.utility = Skill(root, baseName, "Utility", typeof(Idle), "Body");
            skillLocator.special = Skill(root, baseName, "Special", typeof(Idle), "Weapon");

            var death = root.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            death.idleStateMachine = new[] { weaponMachine };
            var hurt = root.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weaponMachine };
            hurt.hurtState = new SerializableEntityStateType(typeof(HurtState));
            hurt.canBeHitStunned = false;

            var cameraTargetParams = root.AddComponent<CameraTargetParams>();
            cameraTargetParams.cameraPivotTransform = cameraPivot.transform;
            var interactor = root.AddComponent<Interactor>();
            var interactionDriver = root.AddComponent<InteractionDriver>();
            interactionDriver.interactor = interactor;

            var modelBase = Child(root.transform, "ModelBase");
            modelBase.transform.localPosition = new Vector3(0f, -1f, 0f);
            var model = BuildModel(modelBase.transform, "mdl" + baseName, root, inputBank, direction);
            var modelLocator = root.AddComponent<ModelLocator>();
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.modelTransform = model.transform;
            direction.targetTransform = modelBase.transform;
            direction.modelAnimator = model.GetComponent<Animator>();
            body.coreTransform = model.GetComponent<ChildLocator>().FindChild("Chest");

            BodyCatalog.StandInRegister(root);
            return root;
        }

        private static GenericSkill Skill(GameObject root, string baseName, string slot, Type state, string machine)
        {
            var skill = root.AddComponent<GenericSkill>();
            skill.skillName = baseName + slot;
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = baseName + slot;
            def.skillName = baseName + slot;
            def.skillNameToken = baseName.ToUpperInvariant() + "_" + slot.ToUpperInvariant() + "_NAME";
            def.skillDescriptionToken = baseName.ToUpperInvariant() + "_" + slot.ToUpperInvariant() + "_DESCRIPTION";
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = machine;
            def.baseRechargeInterval = slot == "Primary" ? 0f : 4f;
            def.isCombatSkill = true;
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = baseName + slot + "Family";
            family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
            skill._skillFamily = family;
            return skill;
        }

        private static GameObject BuildModel(Transform parent, string modelName, GameObject bodyRoot, InputBankTest inputBank, CharacterDirection direction)
        {
            var model = Child(parent, modelName);
            var locator = model.AddComponent<ChildLocator>();
            var made = new Dictionary<string, Transform>();
            foreach (var (name, parentName, pos) in modelChildren)
            {
                var child = Child(parentName != null ? made[parentName] : model.transform, name);
                child.transform.localPosition = pos;
                made[name] = child.transform;
                locator.AddChild(name, child.transform);
            }
            model.AddComponent<Animator>();
            var characterModel = model.AddComponent<CharacterModel>();
            if (bodyRoot) characterModel.body = bodyRoot.GetComponent<CharacterBody>();
            var meshObject = Child(model.transform, modelName + "Mesh");
            var renderer = meshObject.AddComponent<MeshRenderer>();
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial } };
            if (!bodyRoot) return model;

            var aim = model.AddComponent<AimAnimator>();
            aim.inputBank = inputBank;
            aim.directionComponent = direction;

            var group = model.AddComponent<HurtBoxGroup>();
            var hurtBoxObject = Child(made["Chest"], "MainHurtbox");
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            var hurtCollider = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCollider.radius = 0.5f;
            hurtCollider.height = 2f;
            hurtCollider.direction = 1;
            hurtBoxObject.transform.localPosition = new Vector3(0f, -0.55f, 0f);
            var hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = bodyRoot.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            hurtBox.hurtBoxGroup = group;
            hurtBox.indexInGroup = 0;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;

            HitBoxGroupOf(model.transform, "Sword", new Vector3(0f, 1.2f, 1.5f), new Vector3(3f, 2.5f, 3.5f));
            HitBoxGroupOf(model.transform, "Whirlwind", new Vector3(0f, 1.2f, 0f), new Vector3(7f, 3f, 7f));
            return model;
        }

        private static void HitBoxGroupOf(Transform model, string groupName, Vector3 center, Vector3 size)
        {
            var box = Child(model, "Hitbox" + groupName);
            box.layer = LayerIndex.projectile.intVal;
            box.transform.localPosition = center;
            box.transform.localScale = size;
            var hitBox = box.AddComponent<HitBox>();
            var group = model.gameObject.AddComponent<HitBoxGroup>();
            group.groupName = groupName;
            group.hitBoxes = new[] { hitBox };
        }

        private static GameObject Master(string masterName)
        {
            if (cache.TryGetValue(masterName, out var cached) && cached) return cached;
            var root = new GameObject(masterName);
            StandIn.MarkAsset(root);
            cache[masterName] = root;
            string baseName = masterName.EndsWith("MonsterMaster") ? BaseName(masterName, "MonsterMaster") : BaseName(masterName, "Master");
            root.AddComponent<NetworkIdentity>();
            var master = root.AddComponent<CharacterMaster>();
            master.bodyPrefab = Body(baseName + "Body");
            // Every master joins the monster team and gets only a 6 m primary driver and a chase
            // driver; the game's masters carry their own per-character drivers and teams.
            master.teamIndex = TeamIndex.Monster;
            root.AddComponent<Inventory>();
            root.AddComponent<MinionOwnership>();
            root.AddComponent<BaseAI>();
            AddDriver(root, "Primary", SkillSlot.Primary, 0f, 6f, AISkillDriver.MovementType.ChaseMoveTarget);
            AddDriver(root, "Chase", SkillSlot.None, 0f, float.PositiveInfinity, AISkillDriver.MovementType.ChaseMoveTarget);
            return root;
        }

        private static void AddDriver(GameObject root, string name, SkillSlot slot, float minDistance, float maxDistance, AISkillDriver.MovementType movement)
        {
            var driver = root.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.movementType = movement;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
        }

        // The game's effect prefabs: a key under Prefabs/Effects/ or a VFX folder, or a file named as an effect.
        private static bool IsEffectKey(string key, string file, bool legacy)
        {
            if (legacy) return key.StartsWith("Prefabs/Effects/");
            if (!key.EndsWith(".prefab")) return false;
            if (key.Contains("/VFX/")) return true;
            foreach (string word in new[] { "Effect", "VFX", "Impact", "Explosion", "Slash" })
                if (file.Contains(word)) return true;
            return false;
        }

        // A plain effect: EffectComponent and VFXAttributes (as every game effect has), timed out by DestroyOnTimer.
        private static GameObject Effect(string effectName)
        {
            if (cache.TryGetValue(effectName, out var cached) && cached) return cached;
            var root = new GameObject(effectName);
            StandIn.MarkAsset(root);
            cache[effectName] = root;
            root.AddComponent<EffectComponent>().applyScale = true;
            root.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            // Every effect built here times out after 2 s, while the game's effects each set their
            // own lifetime.
            root.AddComponent<DestroyOnTimer>().duration = 2f;
            // Its look: particle parts drawn with materials on the game's effect shaders.
            foreach (var (child, material, shader) in effectParts.TryGetValue(effectName, out var parts) ? parts : new[] { ("Particles", "mat" + effectName, CloudRemap) })
                Child(root.transform, child).AddComponent<ParticleSystem>().GetComponent<ParticleSystemRenderer>().sharedMaterial = EffectMaterial(material, shader);
            // The game's own effects are in the EffectCatalog: taken in with the content packs, or at once when built later.
            if (EffectCatalog.availability.available) EffectCatalog.StandInAdd(new[] { new EffectDef(root) });
            else gameEffects.Add(new EffectDef(root));
            return root;
        }

        private const string CloudRemap = "Hopoo Games/FX/Cloud Remap";

        // The parts of the game's effects whose names the code reads (child, material, shader); any other effect has one Cloud Remap part.
        private static readonly Dictionary<string, (string child, string material, string shader)[]> effectParts = new Dictionary<string, (string, string, string)[]>
        {
            ["VoidMegaCrabAntimatterExplosion"] = new[]
            {
                ("Sphere", "matVoidCrabAntiMatterParticleSphere", CloudRemap), ("Donut", "matVoidCrabAntiMatterParticleDonut", "Hopoo Games/FX/Cloud Intersection Remap"),
                ("Distortion", "matVoidCrabAntiMatterDistortion", "Hopoo Games/FX/Distortion"), ("Debris", "matVoidCrabAntiMatterDebris", CloudRemap),
            },
        };

        // A material on one of the game's effect shaders; a remap shader's material has its own ramp.
        private static Material EffectMaterial(string materialName, string shaderName)
        {
            var material = new Material(EffectShader(shaderName)) { name = materialName };
            if (material.HasProperty("_RemapTex")) material.SetTexture("_RemapTex", new Texture2D(256, 1) { name = "texRamp" + materialName.Substring(3) });
            return material;
        }

        // The game's remap shaders (Cloud Remap and its kin) declare the properties that effect code reads and sets; the others none.
        private static Shader EffectShader(string shaderName)
        {
            Shader shader = Shader.Find(shaderName);
            if (!shaderName.Contains("Remap") || shader.GetPropertyCount() > 0) return shader;
            shader.RegisterProperty("_TintColor", ShaderPropertyType.Color);
            foreach (string texture in new[] { "_MainTex", "_RemapTex" }) shader.RegisterProperty(texture, ShaderPropertyType.Texture);
            // Additive (One / One) by default.
            foreach (string one in new[] { "_SrcBlend", "_DstBlend", "_Boost", "_AlphaBoost", "_InvFade" }) shader.RegisterProperty(one, ShaderPropertyType.Float, 1f);
            foreach (string zero in new[] { "_AlphaBias", "_CloudsOn", "_Cull" }) shader.RegisterProperty(zero, ShaderPropertyType.Float);
            return shader;
        }

        // The Grandparent's sun and grav sphere (kept per key by Addressables): a sphere mesh (its six poles, radius 1) with its Cloud Remap material.
        private static GameObject Sphere(string prefabName)
        {
            var root = new GameObject(prefabName);
            StandIn.MarkAsset(root);
            var mesh = new Mesh { name = prefabName + "Mesh" };
            mesh.vertices = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            mesh.triangles = new[] { 0, 2, 4, 2, 1, 4, 1, 3, 4, 3, 0, 4, 2, 0, 5, 1, 2, 5, 3, 1, 5, 0, 3, 5 };
            root.AddComponent<MeshFilter>().sharedMesh = mesh;
            root.AddComponent<MeshRenderer>().sharedMaterial = EffectMaterial("mat" + prefabName, CloudRemap);
            return root;
        }

        // The meteor storm template: its controller names the storm's warning, travel and impact effects.
        private static GameObject MeteorStorm()
        {
            if (cache.TryGetValue("MeteorStorm", out var cached) && cached) return cached;
            var root = new GameObject("MeteorStorm");
            StandIn.MarkAsset(root);
            cache["MeteorStorm"] = root;
            root.AddComponent<NetworkIdentity>();
            var controller = root.AddComponent<MeteorStormController>();
            controller.warningEffectPrefab = Effect("MeteorStrikePredictionEffect");
            controller.travelEffectPrefab = Effect("MeteorStrikeTravelEffect");
            controller.impactEffectPrefab = Effect("MeteorStrikeImpact");
            return root;
        }

        private static GameObject Display(string displayName)
        {
            if (cache.TryGetValue(displayName, out var cached) && cached) return cached;
            var root = new GameObject(displayName);
            StandIn.MarkAsset(root);
            cache[displayName] = root;
            BuildModel(root.transform, "mdl" + BaseName(displayName, "Display"), null, null, null);
            return root;
        }
    }
}
