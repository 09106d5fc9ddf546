/*
 * On Awake, in the editor as well as in play, sets every material slot of each renderer found in
 * this object and its children to replacementMaterial. Each renderer keeps its slot count, and its
 * name is logged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ReplaceMaterials : MonoBehaviour
{
    public Material replacementMaterial;

    private void Replace()
    {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
	        Debug.Log(renderer.name);
            var newMaterials = new Material[renderer.sharedMaterials.Length];

            for (int i = 0; i < renderer.sharedMaterials.Length; i++)
            {
                newMaterials[i] = replacementMaterial;
            }

            // Assigning sharedMaterials changes the renderer's own assignment rather than a
            // per-instance copy.
            renderer.sharedMaterials = newMaterials;
        }
    }
    
    private void Awake()
    {
        Replace();
    }
}
