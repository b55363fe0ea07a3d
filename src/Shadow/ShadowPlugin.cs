/*
 * Adds one extra skin to an existing character body and registers its display name. Start loads an
 * asset bundle embedded in the assembly, which later steps read from. It then waits for the body
 * catalog, hooks language loading, and swaps the shader on a bundled material. Once the catalog is
 * ready, a SkinDef is built from bundle assets and appended to the body's skin list. While the
 * SkinDef is created, the SkinDef Awake method is temporarily hooked to do nothing.
 */
using BepInEx;
using BepInEx.Logging;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace Shadow
{
    [BepInPlugin("com.Quabeza.Shadow", "Shadow", "1.0.0")]
    public class ShadowPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Shared bundle filled in Start; ReplaceShaders and the skin-building code both read
        /// assets from it, so they only work after Start has loaded it.
        /// </summary>
        private static AssetBundle assetBundle;

        internal static ShadowPlugin Instance { get; private set; }

        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        private void Start()
        {
            Instance = this;

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Shadow.quabezashadow"))
            {
                assetBundle = AssetBundle.LoadFromStream(stream);
            }

            // Defers building the skin until the body catalog is ready, because FindBodyPrefab and
            // FindBodyIndex depend on its data.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Hooks Language.LoadStrings, found by reflection, so every language load also runs
            // LanguageLoadStrings.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);
            ReplaceShaders();
        }

        /// <summary>
        /// Holds the materials whose shader was replaced, keeping a reference to each one.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = [];
        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
                "Assets/Resources/shadow.mat"
            );
        }
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the game's shader is loaded, so every material below
            // gets a ready shader.
            Shader replacementShader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (string path in materialPaths)
            {
                Material mat = assetBundle.LoadAsset<Material>(path);
                // The shader is set before the material is listed; the skin's renderer info later
                // loads a material from the same bundle path.
                mat.shader = replacementShader;
                materialsWithRoRShader.Add(mat);
            }
        }

        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original runs first, so the token set next is added after the game's strings
            // have loaded instead of being replaced by them.
            orig(self);
            self.SetStringByToken("QUABEZA_SKIN_SHADOWSKIN_NAME", "Shadow");
        }

        /// <summary>
        /// Never calls orig, so while this hook is in place the real SkinDef.Awake does not run.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {

        }
        /// <summary>
        /// The order matters: hook Awake, build the skin (CreateInstance would otherwise run
        /// Awake), then remove the hook so later SkinDefs behave normally.
        /// </summary>
        private static void BodyCatalogInit()
        {
            MethodInfo method = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            HookEndpointManager.Add(method, (Action<Action<SkinDef>, SkinDef>)Nothing); // null reference when using AddSkin? idk why

            // Shadow the hedgesogf
            AddSonicTheHedgehogShadowSkinSkin();

            HookEndpointManager.Remove(method, (Action<Action<SkinDef>, SkinDef>)Nothing);
        }
        /// <summary>
        /// Message holds the label of the skin step that failed, and InnerException holds the real
        /// error.
        /// </summary>
        private class FieldException(string message, Exception innerException) : Exception(message, innerException)
        {
        }
        /// <summary>
        /// Each missing piece (body prefab, ModelLocator, ModelSkinController) logs a warning and
        /// stops without changing anything. Every other failure is caught and logged.
        /// </summary>
        private static void AddSonicTheHedgehogShadowSkinSkin()
        {
            string bodyName = "SonicTheHedgehog";
            string skinName = "ShadowSkin";

            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($@"Failed to add ""{skinName}"" skin because ""{bodyName}"" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($@"Failed to add ""{skinName}"" skin to ""{bodyName}"" because it doesn't have ""ModelLocator"" component");
                    return;
                }

                GameObject modelObject = modelLocator.modelTransform.gameObject;
                // A null model object is treated the same as a missing controller.
                ModelSkinController skinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($@"Failed to add ""{skinName}"" skin to ""{bodyName}"" because it doesn't have ""ModelSkinController"" component");
                    return;
                }

                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
                Renderer[] renderers = modelObject.GetComponentsInChildren<Renderer>(true);

                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\Shadow\Icons\ShadowSkinIcon.png"));

                skin.name = skinName;
                skin.nameToken = "QUABEZA_SKIN_SHADOWSKIN_NAME";
                skin.rootObject = modelObject;

                // Uses the body's first existing skin as the base. An empty skins array throws
                // here, and the error is reported under "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = [skinController.skins[0]]);
                // FirstOrDefault yields null when no unlockable has that cached name, which leaves
                // the skin with no unlockable set.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = (ContentManager.unlockableDefs).FirstOrDefault(def => def.cachedName == "Shadow"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = []);
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos =
                [
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/shadow.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers.First(r => r.name == "SonicMesh")
                    }
                ]);
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements =
                [
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\Shadow\Meshes\Shadow.mesh"),
                        renderer = renderers.First(r => r.name == "SonicMesh")
                    }
                ]);
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = []);
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = []);

                // Array.Resize allocates a new array one slot longer. For example, 3 skins become
                // 4, and the new skin goes at index 3.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
                // The catalog still points at the old array, so the resized controller array is
                // stored back under the body's index.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (FieldException e)
            {
                // Names the labelled step from TryCatchThrow and logs the underlying error
                // separately.
                InstanceLogger.LogWarning($@"Failed to add ""{skinName}"" skin to ""{bodyName}""");
                InstanceLogger.LogWarning("Field causing issue: " + e.Message);
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($@"Failed to add ""{skinName}"" skin to ""{bodyName}""");
                InstanceLogger.LogError(e);
            }
        }

        private static void TryCatchThrow(string message, Action action)
        {
            // A null action does nothing. Any exception from the action is rethrown as a
            // FieldException tagged with the step label.
            try { action?.Invoke(); }
            catch (Exception e) { throw new FieldException(message, e); }
        }
    }
}
