/*
 * Controls a mobile shader's features on materials that use it. Public helpers check the shader
 * name and write float properties such as the feature mask, LOD limit, lighting mode and color
 * mode. They then pass the material to one shared ShaderFeatureManager. The manager reads those
 * properties into a feature table, drops features whose combined LOD cost exceeds the material's
 * limit, and switches the matching keywords and blend settings. UpdateMaterialInstance must run
 * before SetAllKeywords, because keywords come from the state the last read left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
 
public static class UniversalShaderUtility
{
    /// <summary>
    /// Every public helper compares material.shader.name with this string and, when it differs,
    /// logs an error and changes nothing.
    /// </summary>
    private const string ShaderName = "CustomMobile/Universal";

    #region Public API

    /// <summary>
    /// Gets all Materials using Universal Shader from scene.
    /// </summary>
    public static List<Material> FindAllValidMaterials()
    {
        // Takes only each renderer's first shared material and keeps duplicates, so a material on
        // three renderers appears three times in the result.
        var materials = UnityEngine.Object.FindObjectsOfType<Renderer>()
                                    .Where(m => m.sharedMaterial != null && m.sharedMaterial.shader.name == ShaderName)
                                    .Select(m => m.sharedMaterial)
                                    .ToList();
        return materials;
    }

    /// <summary>
    /// Returns boolean whether the feature is enabled on given material.
    /// </summary>
    public static bool IsFeatureEnabled(Material material, FeatureFlags feature)
    {
        if (material.shader.name != ShaderName)
        {
            Debug.LogError("This material doesn't use mobile universal shader!");
            return false;
        }

        // The mask is stored as a float property, so it is cast to int before becoming flags;
        // every combination of the four bits, up to 15, is exact as a float.
        var flags = (FeatureFlags) (int) material.GetFloat("_FeatureMask");
        // Any shared bit counts: asking for Color | MainTexture on a mask holding only MainTexture
        // returns true.
        if ((feature & flags) == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets given feature of given materials to enabled/disabled.
    /// </summary>
    public static void SetFeature(Material[] materials, FeatureFlags feature, bool state)
    {
        // Each material is checked on its own, so a material with another shader logs an error and
        // the loop goes on to the next.
        foreach (var mat in materials)
        {
            SetFeature(mat, feature, state);
        }
    }

    /// <summary>
    /// Sets given feature of given materials to enabled/disabled.
    /// </summary>
    public static void SetFeature(List<Material> materials, FeatureFlags feature, bool state)
    {
        foreach (var mat in materials)
        {
            SetFeature(mat, feature, state);
        }
    }

    /// <summary>
    /// Sets given feature of given material to enabled/disabled.
    /// </summary>
    public static void SetFeature(Material material, FeatureFlags feature, bool state)
    {
        if (material.shader.name != ShaderName)
        {
            Debug.LogError("Shader features are only supported in mobile universal shader!");
            return;
        }

        // Example: a mask of 3 (Color and MainTexture) with MainTexture turned off becomes 3 & ~2
        // = 1.
        var flags = (FeatureFlags)(int) material.GetFloat("_FeatureMask");
        if (state)
        {
            flags |= feature;
        }
        else
        {
            flags &= ~feature;
        }
        material.SetFloat("_FeatureMask", (float)flags);
        // The manager rereads the stored properties and trims features against _LodLimit before
        // the keyword pass, which depends on that state, so these two calls must stay in this
        // order.
        FeatureManager.UpdateMaterialInstance(material);
        FeatureManager.SetAllKeywords(material);
    }

    /// <summary>
    /// Sets all the feature flags at once on given materials.
    /// </summary>
    public static void SetFeatureFlags(List<Material> materials, FeatureFlags flags)
    {
        foreach (var mat in materials)
        {
            SetFeatureFlags(mat, flags);
        }
    }

    /// <summary>
    /// Sets all the feature flags at once on given materials.
    /// </summary>
    public static void SetFeatureFlags(Material[] materials, FeatureFlags flags)
    {
        foreach (var mat in materials)
        {
            SetFeatureFlags(mat, flags);
        }
    }

    /// <summary>
    /// Sets all the feature flags at once on given material.
    /// </summary>
    public static void SetFeatureFlags(Material material, FeatureFlags flags)
    {
        if (material.shader.name != ShaderName)
        {
            Debug.LogError("Shader features are only supported in mobile universal shader!");
            return;
        }

        // Replaces the whole mask, so any toggle not present in flags is turned off.
        material.SetFloat("_FeatureMask", (float)flags);
        FeatureManager.UpdateMaterialInstance(material);
        FeatureManager.SetAllKeywords(material);
    }

    /// <summary>
    /// Sets LOD limit of given materials.
    /// </summary>
    public static void SetLodLimit(List<Material> materials, int lodLimit)
    {
        foreach (var mat in materials)
        {
            SetLodLimit(mat, lodLimit);
        }
    }

    /// <summary>
    /// Sets LOD limit of given materials.
    /// </summary>
    public static void SetLodLimit(Material[] materials, int lodLimit)
    {
        foreach (var mat in materials)
        {
            SetLodLimit(mat, lodLimit);
        }
    }

    /// <summary>
    /// Sets LOD limit of given material.
    /// </summary>
    public static void SetLodLimit(Material material, int lodLimit)
    {
        if (material.shader.name != ShaderName)
        {
            Debug.LogError("LOD limit is only supported in mobile universal shader!");
            return;
        }

        // Zero is accepted; only negative limits are rejected.
        if (lodLimit < 0)
        {
            Debug.LogError("LOD limit cannot be negative!");
            return;
        }

        // When the limit is below the enabled features' combined cost, the manager drops features
        // with positive quality impact until the cost fits.
        material.SetFloat("_LodLimit", lodLimit);
        FeatureManager.UpdateMaterialInstance(material);
        FeatureManager.SetAllKeywords(material);
    }

    /// <summary>
    /// Sets lighting mode of given materials.
    /// </summary>
    public static void SetLightingMode(List<Material> materials, LightingMode mode)
    {
        foreach (var mat in materials)
        {
            SetLightingMode(mat, mode);
        }
    }

    /// <summary>
    /// Sets lighting mode of given materials.
    /// </summary>
    public static void SetLightingMode(Material[] materials, LightingMode mode)
    {
        foreach (var mat in materials)
        {
            SetLightingMode(mat, mode);
        }
    }

    /// <summary>
    /// Sets lighting mode of given material.
    /// </summary>
    public static void SetLightingMode(Material material, LightingMode mode)
    {
        if (material.shader.name != ShaderName)
        {
            Debug.LogError("Lighting mode can only be changed in mobile universal shader!");
            return;
        }

        // The enum value is stored as a float and ReadFeatures casts it back, so it must remain a
        // valid LightingMode value.
        material.SetFloat("_LightMode", (float)mode);
        FeatureManager.UpdateMaterialInstance(material);
        FeatureManager.SetAllKeywords(material);
    }

    /// <summary>
    /// Sets color source of given materials.
    /// </summary>
    public static void SetColorSource(List<Material> materials, ColorMode mode)
    {
        foreach (var mat in materials)
        {
            SetColorSource(mat, mode);
        }
    }

    /// <summary>
    /// Sets color source of given materials.
    /// </summary>
    public static void SetColorSource(Material[] materials, ColorMode mode)
    {
        foreach (var mat in materials)
        {
            SetColorSource(mat, mode);
        }
    }

    /// <summary>
    /// Sets color source of given material.
    /// </summary>
    public static void SetColorSource(Material material, ColorMode mode)
    {
        if (material.shader.name != ShaderName)
        {
            Debug.LogError("Color source can only be changed in mobile universal shader!");
            return;
        }

        material.SetFloat("_ColorMode", (float)mode);
        FeatureManager.UpdateMaterialInstance(material);
        FeatureManager.SetAllKeywords(material);
    }

    /// <summary>
    /// Sets some of the shader features on/off, LOD limit, lighting and color input.
    /// </summary>
    public static void SetFeatures(Material material, params FeatureName[] features)
    {
        if (material.shader.name != ShaderName)
        {
            Debug.LogError("Shader features are only supported in mobile universal shader!");
            return;
        }

        // Lighting and color names write their properties at once, while toggle names only collect
        // bits; the final SetFeatureFlags writes the whole mask, so toggles left out of features
        // end up off.
        var flags = FeatureFlags.None;
        foreach (var feature in features)
        {
            // Is lighting mode
            if ((int) feature < (int) FeatureName.Color)
            {
                var i = (int) feature;
                // LightingUnlit (1) maps to mode 0 and LightingOrenNayar (5) maps to mode 4; None
                // also maps to 0, Unlit.
                material.SetFloat("_LightMode", i == 0 ? 0 : i - 1);
                continue;
            }

            // Is color input mode
            if ((int) feature < (int) FeatureName.MainTexture)
            {
                // Color gives ColorMode.Custom (6 - 6 = 0) and VertexColor gives ColorMode.Vertex
                // (7 - 6 = 1).
                material.SetFloat("_ColorMode", (int)feature - (int)FeatureName.Color);
                continue;
            }

            // Is feature a shader feature that can be turned off and on
            flags |= NameToFlag(feature);
        }

        // Also runs the manager update and keyword pass, which pick up the lighting and color
        // values written above.
        SetFeatureFlags(material, flags);
    }

    #endregion

    #region Internals

    /// <summary>
    /// Created on first access and then shared by every helper, so each call overwrites the
    /// manager's per-material state.
    /// </summary>
    static internal ShaderFeatureManager FeatureManager => _featureManager ?? (_featureManager = new ShaderFeatureManager());
    private static ShaderFeatureManager _featureManager = null;

    public class ShaderFeatureManager
    {
        /// <summary>
        /// One row of the feature table. lodImpact is the cost counted against the LOD limit, and
        /// qualityImpact sets the drop order, with negative values never dropped. fallbackFeature
        /// (None by default) is marked used when this feature is dropped. isEnabled is what the
        /// material asks for, and isUsed is what survives trimming and drives the keyword.
        /// </summary>
        private class ShaderFeature
        {
            public int lodImpact;
            public int qualityImpact;
            public FeatureName fallbackFeature;
            public string shaderKeyword;

            public bool isEnabled;
            public bool isUsed;
        }

        /// <summary>
        /// Holds one entry for each FeatureName except None, so the indexer throws
        /// KeyNotFoundException when given None.
        /// </summary>
        private readonly Dictionary<FeatureName, ShaderFeature> shaderFeatures;
        /// <summary>
        /// featureFlags and blendMode are copied from the last material ReadFeatures read, and
        /// SetAllKeywords writes them back.
        /// </summary>
        private FeatureFlags featureFlags;
        private BlendMode blendMode;

        internal ShaderFeatureManager()
        {
            // Unlit, vertex-lit, Lambert, Color and MainTexture have negative quality impact and
            // stay in use. Blinn-Phong and Oren-Nayar fall back to Lambert when dropped, saving 10
            // and 20 LOD.
            shaderFeatures = new Dictionary<FeatureName, ShaderFeature>()
            {
                {FeatureName.LightingUnlit,
                    new ShaderFeature() {
                    lodImpact = 100,
                    qualityImpact = -1,
                    shaderKeyword = "LIGHTING_UNLIT"
                }},
                {FeatureName.LightingVertexLit,
                    new ShaderFeature() {
                    lodImpact = 110,
                    qualityImpact = -1,
                    shaderKeyword = "LIGHTING_VERTEXLIT"}},
                {FeatureName.LightingLambert,
                    new ShaderFeature() {
                    lodImpact = 120,
                    qualityImpact = -1,
                    shaderKeyword = "LIGHTING_LAMBERT"}},
                {FeatureName.LightingBlinnPhong,
                    new ShaderFeature() {
                    lodImpact = 130,
                    qualityImpact = 70,
                    fallbackFeature = FeatureName.LightingLambert,
                    shaderKeyword = "LIGHTING_BLINNPHONG"
                    }},
                {FeatureName.LightingOrenNayar,
                    new ShaderFeature() {
                    lodImpact = 140,
                    qualityImpact = 70,
                    fallbackFeature = FeatureName.LightingLambert,
                    shaderKeyword = "LIGHTING_ORENNAYAR"
                    }},
                {FeatureName.Color,
                    new ShaderFeature() {
                    lodImpact = 10,
                    qualityImpact = -2,
                    shaderKeyword = "USE_COLOR"}},
                {FeatureName.VertexColor,
                    new ShaderFeature() {
                    lodImpact = 10,
                    qualityImpact = 100,
                    shaderKeyword = "USE_VC"
                    }},
                {FeatureName.MainTexture,
                    new ShaderFeature() {
                    lodImpact = 50,
                    qualityImpact = -3,
                    shaderKeyword = "USE_TEXTURE"}},
                {FeatureName.NormalMap,
                    new ShaderFeature() {
                    lodImpact = 100,
                    qualityImpact = 50,
                    shaderKeyword = "USE_BUMPMAP"
                    }},
                {FeatureName.CubemapReflection,
                    new ShaderFeature() {
                    lodImpact = 50,
                    qualityImpact = 30,
                    shaderKeyword = "USE_REFLECTIONS"
                    }},
            };
        }

        /// <summary>
        /// Reads the cached mask, not the material, so it reflects the last ReadFeatures or
        /// SetFeatureToggleValue. Color and VertexColor share one bit, and lighting names map to
        /// None, so they always return false.
        /// </summary>
        public bool GetFeatureToggleValue(FeatureName featureName)
        {
            var f = NameToFlag(featureName);
            return (featureFlags & f) != 0;
        }

        /// <summary>
        /// Writes to currentMaterial, which only UpdateMaterialInstance sets, so that call must
        /// come first; keywords are not refreshed here, so SetAllKeywords has to follow.
        /// </summary>
        public void SetFeatureToggleValue(FeatureName featureName, bool state)
        {
            var f = NameToFlag(featureName);
            if (state)
            {
                featureFlags |= f;
            }
            else
            {
                featureFlags &= ~f;
            }
            currentMaterial.SetFloat("_FeatureMask", (float)featureFlags);
        }

        public bool IsFeatureEnabled(FeatureName featureName) => shaderFeatures[featureName].isEnabled;
        public bool IsFeatureUsed(FeatureName featureName) => shaderFeatures[featureName].isUsed;
        /// <summary>
        /// Places negative, never-dropped features after the positive ones: 70 stays 70, while -1
        /// becomes 100 and -3 becomes 300.
        /// </summary>
        public int GetFeatureQualitySortingValue(FeatureName featureName)
        {
            var sort = shaderFeatures[featureName].qualityImpact;
            if (sort > 0)
            {
                return sort;
            }

            return -sort * 100;
        }

        public int GetFeatureLodImpact(FeatureName featureName) => shaderFeatures[featureName].lodImpact;
        public int GetFeatureQualityImpact(FeatureName featureName) => shaderFeatures[featureName].qualityImpact;

        /// <summary>
        /// Example: Blinn-Phong costs 130 and its Lambert fallback 120, so the saving is 10;
        /// features without a fallback give 0.
        /// </summary>
        public int GetFallbackLodDifference(FeatureName featureName)
        {
            if (shaderFeatures[featureName].fallbackFeature == FeatureName.None)
            {
                return 0;
            }

            return shaderFeatures[featureName].lodImpact - shaderFeatures[shaderFeatures[featureName].fallbackFeature].lodImpact;
        }

        /// <summary>
        /// Counts every feature the material requests, including those OptimizeToLod has since
        /// marked unused.
        /// </summary>
        public int MaxCurrentLod => shaderFeatures.Values.Where(s => s.isEnabled).Sum(s => s.lodImpact);

        private Material currentMaterial = null;

        /// <summary>
        /// Keeps the material for later parameterless calls, rebuilds the table from it and trims
        /// to its _LodLimit.
        /// </summary>
        public void UpdateMaterialInstance(Material material)
        {
            currentMaterial = material;
            ReadFeatures(material);
            OptimizeToLod((int) material.GetFloat("_LodLimit"));
        }

        public void ReadFeatures(Material material = null)
        {
            if (material == null)
            {
                material = currentMaterial;
            }

            // Values outside BlendMode match no case in SetupMaterialWithBlendMode, so the blend
            // setup is left untouched.
            featureFlags = (FeatureFlags) (int) material.GetFloat("_FeatureMask");
            blendMode = (BlendMode) (int) material.GetFloat("_BlendMode");
            var lightingMode = (LightingMode) (int) material.GetFloat("_LightMode");
            var colorMode = (ColorMode) (int) material.GetFloat("_ColorMode");

            // Exactly one lighting entry is enabled for values 0 to 4; any other value enables
            // none.
            SetFeatureEnabled(FeatureName.LightingUnlit, lightingMode == LightingMode.Unlit);
            SetFeatureEnabled(FeatureName.LightingVertexLit, lightingMode == LightingMode.VertexLit);
            SetFeatureEnabled(FeatureName.LightingLambert, lightingMode == LightingMode.Lambert);
            SetFeatureEnabled(FeatureName.LightingBlinnPhong, lightingMode == LightingMode.BlinnPhong);
            SetFeatureEnabled(FeatureName.LightingOrenNayar, lightingMode == LightingMode.OrenNayar);

            // A custom color counts only when the Color bit is set and the color is not white.
            SetFeatureEnabled(FeatureName.Color,
                ((colorMode == ColorMode.Custom) && (material.GetColor("_Color") != Color.white)) && ((featureFlags & FeatureFlags.Color) != 0));
            SetFeatureEnabled(FeatureName.VertexColor, (colorMode == ColorMode.Vertex) && ((featureFlags & FeatureFlags.Color) != 0));

            SetFeatureEnabled(FeatureName.MainTexture,
                (material.GetTexture("_MainTex") != null) && ((featureFlags & FeatureFlags.MainTexture) != 0));
            // Normal maps also need lighting beyond Unlit and VertexLit.
            SetFeatureEnabled(FeatureName.NormalMap, (material.GetTexture("_BumpMap") != null)
                && ((featureFlags & FeatureFlags.NormalMap) != 0)
                && (lightingMode != LightingMode.Unlit)
                && (lightingMode != LightingMode.VertexLit));
            SetFeatureEnabled(FeatureName.CubemapReflection, (material.GetTexture("_Cube") != null) && ((featureFlags & FeatureFlags.CubeReflection) != 0));
        }

        /// <summary>
        /// Must follow ReadFeatures and OptimizeToLod for the same material, since the blend mode,
        /// isUsed values and mask all come from cached state.
        /// </summary>
        public void SetAllKeywords(Material material = null)
        {
            if (material == null)
            {
                material = currentMaterial;
            }

            SetupMaterialWithBlendMode(material, blendMode);

            // Set keywords
            SetKeyword(material, FeatureName.LightingUnlit);
            SetKeyword(material, FeatureName.LightingVertexLit);
            SetKeyword(material, FeatureName.LightingLambert);
            SetKeyword(material, FeatureName.LightingBlinnPhong);
            SetKeyword(material, FeatureName.LightingOrenNayar);
            SetKeyword(material, FeatureName.Color);
            SetKeyword(material, FeatureName.VertexColor);
            SetKeyword(material, FeatureName.MainTexture);
            SetKeyword(material, FeatureName.NormalMap);
            SetKeyword(material, FeatureName.CubemapReflection);

             // Writes the cached mask back, so a mask changed through SetFeatureToggleValue
             // reaches the material.
             material.SetFloat("_FeatureMask", (float)featureFlags);
        }

        /// <summary>
        /// Resets isUsed together with isEnabled, so each read clears earlier trimming until
        /// OptimizeToLod runs again.
        /// </summary>
        private void SetFeatureEnabled(FeatureName featureName, bool state)
        {
            shaderFeatures[featureName].isEnabled = state;
            shaderFeatures[featureName].isUsed = state;
        }

        /// <summary>
        /// Follows isUsed rather than isEnabled, so a feature dropped by OptimizeToLod loses its
        /// keyword even while the material still asks for it.
        /// </summary>
        private void SetKeyword(Material material, FeatureName featureName)
        {
            if (shaderFeatures[featureName].isUsed)
            {
                material.EnableKeyword(shaderFeatures[featureName].shaderKeyword);
                return;
            }
            material.DisableKeyword(shaderFeatures[featureName].shaderKeyword);
        }

        private void SetupMaterialWithBlendMode(Material material, BlendMode newBlendMode)
        {
            // Values not listed leave the tag, blend factors, depth writes and render queue as
            // they were.
            switch (newBlendMode)
            {
                case BlendMode.Opaque:
                    material.SetOverrideTag("RenderType", string.Empty);
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // -1 makes the material use the shader's own render queue.
                    material.renderQueue = -1;
                    break;
                case BlendMode.Cutout:
                    material.SetOverrideTag("RenderType", "TransparentCutout");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.EnableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // 2450 is the alpha-test queue; 3000 in the two cases below is the transparent
                    // queue.
                    material.renderQueue = 2450;
                    break;
                case BlendMode.Fade:
                    material.SetOverrideTag("RenderType", "Transparent");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.EnableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                    break;
                case BlendMode.Transparent:
                    material.SetOverrideTag("RenderType", "Transparent");
                    // A One source factor expects color already multiplied by alpha, unlike Fade's
                    // SrcAlpha.
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                    break;
            }
        }

        /// <summary>
        /// Trims only enabled features. Example: limit 250 with Blinn-Phong 130, MainTexture 50,
        /// NormalMap 100 and CubemapReflection 50 gives a total of 330. In quality order,
        /// MainTexture (-3) stays, CubemapReflection is dropped (280), NormalMap is dropped (180,
        /// target reached) and Blinn-Phong stays.
        /// </summary>
        public void OptimizeToLod(int maximumLod)
        {
            var featureList = shaderFeatures.Where(f => f.Value.isEnabled).Select(f => f.Value).ToList();

            var totalLod = featureList.Sum(f => f.lodImpact);
            // Within the limit every enabled feature is used and no fallback is involved.
            if (totalLod <= maximumLod)
            {
                foreach (var f in featureList)
                {
                    f.isUsed = true;
                }

                return;
            }

            var lodTargetReached = false;

            // Ascending quality impact, so among the droppable features the lowest positive value
            // is removed first.
            featureList.Sort((ShaderFeature a, ShaderFeature b) => (a.qualityImpact).CompareTo(b.qualityImpact));

            for (var i = 0; i < featureList.Count; i++)
            {
                var f = featureList[i];
                if (lodTargetReached)
                {
                    f.isUsed = true;
                    continue;
                }

                // Negative quality impact marks features that are never dropped.
                if (f.qualityImpact < 0)
                {
                    f.isUsed = true;
                    continue;
                }

                var lodImpact = f.lodImpact;
                f.isUsed = false;

                var fallbackFeatureName = f.fallbackFeature;
                // Dropping a feature that has a fallback saves only the difference, and the
                // fallback is marked used even though it is neither enabled nor in the list.
                if (fallbackFeatureName != FeatureName.None)
                {
                    shaderFeatures[fallbackFeatureName].isUsed = true;
                    lodImpact -= shaderFeatures[fallbackFeatureName].lodImpact;
                }

                totalLod -= lodImpact;

                // Once the total fits, every later feature in the sorted list stays in use.
                if (totalLod <= maximumLod)
                {
                    lodTargetReached = true;
                }
            }
        }
    }

    /// <summary>
    /// Color and VertexColor share one bit, while lighting names and None have no bit, so OR-ing
    /// them adds nothing.
    /// </summary>
    public static FeatureFlags NameToFlag(FeatureName featureName)
    {
        switch (featureName)
        {
            case FeatureName.Color:
            case FeatureName.VertexColor:
                return FeatureFlags.Color;

            case FeatureName.MainTexture:
                return FeatureFlags.MainTexture;

            case FeatureName.NormalMap:
                return FeatureFlags.NormalMap;

            case FeatureName.CubemapReflection:
                return FeatureFlags.CubeReflection;

            default:
                return FeatureFlags.None;
        }
    }

    /// <summary>
    /// Stored as a float in _LightMode; SetFeatures computes it as the lighting FeatureName value
    /// minus one.
    /// </summary>
    public enum LightingMode
    {
        Unlit = 0,
        VertexLit = 1,
        Lambert = 2,
        BlinnPhong = 3,
        OrenNayar = 4
    }

    public enum BlendMode
    {
        Opaque = 0,
        Cutout = 1,
        Fade = 2,
        Transparent = 3
    }

    public enum ColorMode
    {
        Custom = 0,
        Vertex = 1
    }

    /// <summary>
    /// Stored as a float in _FeatureMask; every combination of these four bits is exact.
    /// </summary>
    [Flags]
    public enum FeatureFlags
    {
        None = 0,
        Color = 1 << 0,
        MainTexture = 1 << 1,
        NormalMap = 1 << 2,
        CubeReflection = 1 << 3
    }

    /// <summary>
    /// Order matters: SetFeatures treats values below Color as lighting and values from Color up to
    /// MainTexture as color source.
    /// </summary>
    public enum FeatureName
    {
        None,
        LightingUnlit,
        LightingVertexLit,
        LightingLambert,
        LightingBlinnPhong,
        LightingOrenNayar,
        Color,
        VertexColor,
        MainTexture,
        NormalMap,
        CubemapReflection
    }

    #endregion
}
