/*
 * Writes material details for a GameObject hierarchy to the Unity console. PrintAllMaterials walks
 * every renderer, including inactive ones. For each it logs the shared materials, then the
 * per-renderer instance materials, compares each instance with the shared material in the same
 * slot, and checks it for a fixed set of clipping properties. PrintMaterialsSimple logs only one
 * line per shared material slot. Neither method changes object names or transforms.
 */
using UnityEngine;

public static class MaterialDebugger
{
    /// <summary>
    /// Prints all material information for a GameObject and its children
    /// </summary>
    public static void PrintAllMaterials(GameObject model)
    {
        if (model == null)
        {
            Debug.LogError("Model is null!");
            return;
        }

        Debug.Log($"=== MATERIAL DEBUG FOR: {model.name} ===");
        
        // Passing true includes renderers on inactive objects, so the count can exceed what is
        // visible.
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
        Debug.Log($"Found {renderers.Length} renderers total");

        for (int r = 0; r < renderers.Length; r++)
        {
            Renderer renderer = renderers[r];
            // r + 1 makes this header count from 1, while PrintMaterialsSimple labels renderers
            // from 0.
            Debug.Log($"\n--- Renderer {r + 1}: {renderer.gameObject.name} ---");
            Debug.Log($"Renderer Type: {renderer.GetType().Name}");
            Debug.Log($"Active: {renderer.gameObject.activeInHierarchy}");
            Debug.Log($"Enabled: {renderer.enabled}");

            // Print shared materials (original assets)
            Material[] sharedMaterials = renderer.sharedMaterials;
            Debug.Log($"Shared Materials Count: {sharedMaterials.Length}");
            
            for (int m = 0; m < sharedMaterials.Length; m++)
            {
                Material mat = sharedMaterials[m];
                // A renderer can leave a slot empty, so a null slot is logged as NULL rather than
                // read.
                if (mat != null)
                {
                    Debug.Log($"  SharedMaterial[{m}]: {mat.name}");
                    Debug.Log($"  SharedShader[{m}]: {mat.shader.name}");
                    // Only the texture's name is logged; a material with no main texture prints
                    // NULL.
                    Debug.Log($"  SharedMainTexture[{m}]: {(mat.mainTexture ? mat.mainTexture.name : "NULL")}");
                    Debug.Log($"  SharedColor[{m}]: {mat.color}");
                }
                else
                {
                    Debug.Log($"  SharedMaterial[{m}]: NULL");
                }
            }

            // Print instance materials (actual rendering materials)
            Material[] instanceMaterials = renderer.materials;
            // In Unity, reading renderer.materials creates per-renderer copies of the materials,
            // so this logging itself gives the renderer instance materials. The comparison below
            // then usually reports false.
            Debug.Log($"Instance Materials Count: {instanceMaterials.Length}");
            
            for (int m = 0; m < instanceMaterials.Length; m++)
            {
                Material mat = instanceMaterials[m];
                if (mat != null)
                {
                    Debug.Log($"  InstanceMaterial[{m}]: {mat.name}");
                    Debug.Log($"  InstanceShader[{m}]: {mat.shader.name}");
                    Debug.Log($"  InstanceMainTexture[{m}]: {(mat.mainTexture ? mat.mainTexture.name : "NULL")}");
                    Debug.Log($"  InstanceColor[{m}]: {mat.color}");
                    
                    // Check if instance is same as shared
                    bool isSame = (m < sharedMaterials.Length && mat == sharedMaterials[m]);
                    // The bounds test keeps the comparison from indexing past sharedMaterials when
                    // the two arrays differ in length.
                    Debug.Log($"  Same as SharedMaterial: {isSame}");
                    
                    // Check for common clipping properties
                    CheckClippingProperties(mat, m);
                }
                else
                {
                    Debug.Log($"  InstanceMaterial[{m}]: NULL");
                }
            }
        }
        
        Debug.Log("=== END MATERIAL DEBUG ===\n");
    }

    /// <summary>
    /// Simple method to just print shader names quickly
    /// </summary>
    public static void PrintMaterialsSimple(GameObject model)
    {
        if (model == null)
        {
            Debug.LogError("Model is null!");
            return;
        }

        Debug.Log($"=== SIMPLE MATERIAL DEBUG FOR: {model.name} ===");
        
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
        
        for (int r = 0; r < renderers.Length; r++)
        {
            Renderer renderer = renderers[r];
            // Shared materials are read here, so this method does not create material instances
            // the way PrintAllMaterials does.
            Material[] materials = renderer.sharedMaterials; // Use original materials
            
            for (int m = 0; m < materials.Length; m++)
            {
                if (materials[m] != null)
                {
                    // Tags give renderer index, then slot: [0][1] is the second material slot of
                    // the first renderer found.
                    Debug.Log($"[{r}][{m}] {renderer.gameObject.name} -> {materials[m].name} -> {materials[m].shader.name}");
                }
                else
                {
                    Debug.Log($"[{r}][{m}] {renderer.gameObject.name} -> NULL MATERIAL");
                }
            }
        }
        
        Debug.Log("=== END SIMPLE DEBUG ===\n");
    }

    /// <summary>
    /// Checks for common clipping/cross-section properties in a material
    /// </summary>
    private static void CheckClippingProperties(Material material, int index)
    {
        // Common property names for clipping/cross-sectioning
        string[] clippingProps = {
            "_PlanePositionX", "_PlanePositionY", "_PlanePositionZ",
            "_SliceVectorX", "_SliceVectorY", "_SliceVectorZ"
        };

        // This flag lets one summary line replace six separate "missing" lines when none of the
        // properties exist.
        bool foundAnyClippingProps = false;
        
        foreach (string prop in clippingProps)
        {
            // HasProperty guards GetVector, so only properties the material's shader declares are
            // read.
            if (material.HasProperty(prop))
            {
                Vector4 value = material.GetVector(prop);
                Debug.Log($"  InstanceMaterial[{index}] has {prop}: {value}");
                foundAnyClippingProps = true;
            }
        }
        
        // A material carrying any one of the six names gets no summary line, only the per-property
        // lines above.
        if (!foundAnyClippingProps)
        {
            Debug.Log($"  InstanceMaterial[{index}] has NO clipping properties");
        }
    }
}
