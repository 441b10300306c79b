/*
 * Loads an embedded platform-specific asset bundle and a JSON catalog once, then serves item icons
 * and 3D models from them on demand. Each model is built as an inactive, scene-persistent template
 * whose materials are recreated on an opaque material from a native game item, so the bundle art
 * renders with the game's shaders; templates are cached per asset id and cloned by Instantiate. On
 * a headless host the icon, model and instantiate calls return null without loading. Shutdown
 * destroys templates and rebuilt materials and unloads the bundle, so the next call loads afresh.
 */
using System; using System.Collections.Generic; using System.Linq; using UnityEngine;
namespace ZalraRia.Cyribex.OriginalArt;
/// <summary>
/// ids maps each asset id and each prefab alias to its asset id; nativeMaterials maps a bundle
/// material name to the native prefab that supplies its base material.
/// </summary>
static class OriginalItemArt{static AssetBundle bundle;static Dictionary<string,string> ids;static Dictionary<string,string> nativeMaterials;
[Serializable] sealed class Catalog{ public Entry[] assets; public Surface[] materials; } [Serializable] sealed class Surface{ public string id; public string nativePrefab; } [Serializable] sealed class Entry{ public string id; public string[] prefabs; }
/// <summary>
/// Exactly one manifest resource must end with the platform suffix, else Single throws; a Linux
/// player or server picks the linux bundle, any other platform the windows one. Duplicate ids or
/// aliases make Dictionary.Add throw; an alias equal to its own id is skipped so it is not added
/// twice.
/// </summary>
static void Load(){ if(bundle) return; System.Reflection.Assembly assembly=typeof(OriginalItemArt).Assembly; var platform=Application.platform==RuntimePlatform.LinuxPlayer||Application.platform==RuntimePlatform.LinuxServer?"linux":"windows"; string resource=assembly.GetManifestResourceNames().Single(n=>n.EndsWith(".original-items."+platform,StringComparison.Ordinal)); using(var resourceStream=assembly.GetManifestResourceStream(resource)!)using(var memory=new System.IO.MemoryStream()){resourceStream.CopyTo(memory);bundle=AssetBundle.LoadFromMemory(memory.ToArray());} if(!bundle)throw new InvalidOperationException("Original item art bundle did not load: "+resource); using(var catalogStream=assembly.GetManifestResourceStream("CyriBex.OriginalItems.catalog.json")!)using(var reader=new System.IO.StreamReader(catalogStream)){ids=new Dictionary<string,string>(StringComparer.Ordinal);var catalog=Newtonsoft.Json.JsonConvert.DeserializeObject<Catalog>(reader.ReadToEnd());if(catalog?.assets==null||catalog.assets.Length==0)throw new System.IO.InvalidDataException("Original item catalog contains no assets");nativeMaterials=new Dictionary<string,string>(StringComparer.Ordinal);foreach(var surface in catalog.materials??Array.Empty<Surface>())if(!string.IsNullOrEmpty(surface.nativePrefab))nativeMaterials.Add(surface.id,surface.nativePrefab);foreach(var entry in catalog.assets){ids.Add(entry.id,entry.id);foreach(var alias in entry.prefabs??Array.Empty<string>())if(alias!=entry.id)ids.Add(alias,entry.id);}}}
/// <summary>
/// The sprite is looked up by asset id plus _icon, so every alias resolves to the same icon; an
/// unknown prefab throws rather than returning null.
/// </summary>
internal static Sprite Icon(string prefab){if(Crucible.CyribexHeadless.IsHeadless)return null;Load();if(!ids.TryGetValue(prefab,out string asset))throw new KeyNotFoundException("Original icon missing: "+prefab);return bundle.LoadAsset<Sprite>(asset+"_icon")??throw new System.IO.InvalidDataException("Original icon sprite missing: "+asset);}
/// <summary>
/// The default base-material donor is SerpentScale, falling back to TrollHide, searched in the
/// ZNetScene and then in ObjectDB.
/// </summary>
internal static GameObject Model(ZNetScene scene,string prefab){if(Crucible.CyribexHeadless.IsHeadless)return null;GameObject native=scene?scene.GetPrefab("SerpentScale")??scene.GetPrefab("TrollHide"):null;if(!native)native=ObjectDB.instance?ObjectDB.instance.GetItemPrefab("SerpentScale")??ObjectDB.instance.GetItemPrefab("TrollHide"):null;return ModelCore(native,prefab,scene);}
internal static GameObject Model(GameObject native,string prefab){if(Crucible.CyribexHeadless.IsHeadless)return null;return ModelCore(native,prefab,ZNetScene.instance);}
// Renderers below an inactive child are hidden and must not supply the base material.
static bool ActiveBelowRoot(Renderer renderer,Transform root){for(Transform node=renderer.transform;node!=root;node=node.parent)if(!node.gameObject.activeSelf)return false;return true;}
/// <summary>
/// Returns the first shared material, in renderer order, of an enabled mesh or skinned renderer
/// that is visible below the root, whose shader name lacks Snow, whose render queue is at most
/// GeometryLast (2500) and which has a _MainTex texture; a material in queue 3000 is skipped.
/// </summary>
internal static Material NativeBaseMaterial(GameObject source){Material found=source?source.GetComponentsInChildren<Renderer>(true)
    .Where(renderer=>renderer is MeshRenderer or SkinnedMeshRenderer && renderer.enabled && ActiveBelowRoot(renderer,source.transform))
    .SelectMany(renderer=>renderer.sharedMaterials)
    .FirstOrDefault(candidate=>candidate!=null&&candidate.shader!=null&&candidate.shader.name.IndexOf("Snow",StringComparison.OrdinalIgnoreCase)<0&&
        candidate.renderQueue<=(int)UnityEngine.Rendering.RenderQueue.GeometryLast&&candidate.HasProperty("_MainTex")&&candidate.GetTexture("_MainTex")!=null):null;
    // A null source or no qualifying material throws, so a model is never dressed on a missing
    // base.
    if(!found)throw new InvalidOperationException("Native opaque base material with albedo unavailable: "+(source?source.name:"<null>"));return found;}
static readonly List<Material> ownedMaterials=new();
static readonly Dictionary<string,GameObject> models=new(StringComparer.Ordinal);
/// <summary>
/// A cached template is reused only while still alive; a destroyed one fails the Unity truth test
/// and is rebuilt.
/// </summary>
static GameObject ModelCore(GameObject native,string prefab,ZNetScene scene){ Load(); if(!ids.TryGetValue(prefab,out string asset))throw new KeyNotFoundException("Original model missing: "+prefab); if(models.TryGetValue(asset,out GameObject cachedModel)&&cachedModel)return cachedModel; GameObject prefabAsset=bundle.LoadAsset<GameObject>(asset); if(!prefabAsset)throw new System.IO.InvalidDataException("Original model prefab missing: "+asset);
    // Resolved before anything is instantiated, so a missing base throws without leaving objects
    // behind.
    Material nativeMaterial=NativeBaseMaterial(native);
    var model=UnityEngine.Object.Instantiate(prefabAsset); model.name=asset; model.SetActive(false); UnityEngine.Object.DontDestroyOnLoad(model);
    // Each bundle material is rebuilt on a native base material: styles are
    // switched off and the authored albedo, color, gloss, metallic and
    // emission values are carried over.
    var dress=new Dictionary<Material,Material>();
    // A failed dressing destroys the template and its copies, so a retry leaves no orphan behind.
    try{
    foreach(Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
    renderer.sharedMaterials=renderer.sharedMaterials.Select(original=>{
        // Renderers sharing one bundle material share one rebuilt copy.
        if(dress.TryGetValue(original,out Material cached))return cached;
        Material baseMaterial=nativeMaterial;
        // The (Instance) suffix is stripped so runtime names match catalog ids; a listed material
        // takes its base from that prefab instead of the default donor.
        if(nativeMaterials.TryGetValue(original.name.Replace(" (Instance)",""),out string targetPrefab)){
            GameObject targetItem=scene?scene.GetPrefab(targetPrefab):null;
            if(targetItem==null&&ObjectDB.instance!=null)targetItem=ObjectDB.instance.GetItemPrefab(targetPrefab);
            baseMaterial=NativeBaseMaterial(targetItem);
        }
        Material m=new(baseMaterial){name="MW_"+original.name};
        if(m.HasProperty("_MainTex"))m.SetTexture("_MainTex",original.mainTexture);
        if(m.HasProperty("_Color"))m.SetColor("_Color",original.color);m.mainTextureScale=Vector2.one;m.mainTextureOffset=Vector2.zero;
        if(m.HasProperty("_BumpMap"))m.SetTexture("_BumpMap",null);
        // Normal, metal-gloss, emission and style maps inherited from the base are cleared so no
        // donor texture shows on the bundle mesh.
        foreach(string p in new[]{"_MetallicGlossMap","_EmissionMap","_StyleTex"})if(m.HasProperty(p))m.SetTexture(p,null);
        if(m.HasProperty("_UseStyles"))m.SetFloat("_UseStyles",0);m.DisableKeyword("_USESTYLES_ON");
        if(m.HasProperty("_Glossiness"))m.SetFloat("_Glossiness",original.GetFloat("_Glossiness"));
        if(m.HasProperty("_Metallic"))m.SetFloat("_Metallic",original.GetFloat("_Metallic"));
        if(m.HasProperty("_MetalGloss"))m.SetFloat("_MetalGloss",0);
        // Emission carries over only when the bundle material had it enabled; otherwise it is
        // forced off and black, dropping any glow from the base.
        if(m.HasProperty("_EmissionColor")&&original.IsKeywordEnabled("_EMISSION")){m.EnableKeyword("_EMISSION");m.SetColor("_EmissionColor",original.GetColor("_EmissionColor"));}
        else if(m.HasProperty("_EmissionColor")){m.DisableKeyword("_EMISSION");m.SetColor("_EmissionColor",Color.black);}
        ownedMaterials.Add(m);dress.Add(original,m);return m;
    }).ToArray();
    }catch{foreach(var copy in dress.Values){ownedMaterials.Remove(copy);UnityEngine.Object.Destroy(copy);}UnityEngine.Object.Destroy(model);throw;}
    // Cached only after every material was dressed, so a failed build is retried on the next call.
    models[asset]=model;return model;
}
/// <summary>
/// Clones the template under parent with its local transform, then names and activates the clone;
/// returns null wherever Model does.
/// </summary>
internal static GameObject Instantiate(ZNetScene scene,string prefab,Transform parent){var m=Model(scene,prefab);if(!m)return null;var g=UnityEngine.Object.Instantiate(m,parent,false);g.name="cyribex_original_model";g.SetActive(true);return g;}
internal static GameObject Instantiate(GameObject nativeMaterialItem,string prefab,Transform parent){var m=Model(nativeMaterialItem,prefab);if(!m)return null;var g=UnityEngine.Object.Instantiate(m,parent,false);g.name="cyribex_original_model";g.SetActive(true);return g;}
/// <summary>
/// Unload(false) releases the bundle without destroying assets already loaded from it; clearing ids
/// and nativeMaterials makes the next Load read both resources again.
/// </summary>
internal static void Shutdown(){foreach(var model in models.Values)if(model)UnityEngine.Object.Destroy(model);models.Clear();foreach(var material in ownedMaterials)if(material)UnityEngine.Object.Destroy(material);ownedMaterials.Clear();if(bundle)bundle.Unload(false);bundle=null;ids=null;nativeMaterials=null;}}
