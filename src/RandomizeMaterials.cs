using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This component takes an object and goes through all of its MeshRenderers,
/// stochastically replacing nominated materials in the hierarchy with randomly-
/// chosen substitutes.
/// </summary>
public class RandomizeMaterials : MonoBehaviour
{
    /// <summary>
    /// Describes a material that may be used as a randomized material.
    /// </summary>
    [Serializable]
    public class MaterialAlias
    {
        public Material replacementMaterial;
        public float  aliasWeight = 1.0f;
    }

    /// <summary>
    /// Defines a set of random material aliases and weightings to use
    /// as replacements for a given material.
    /// </summary>
    [Serializable]
    public class MaterialAliasSet
    {
        public Material sourceMaterial;
        public MaterialAlias[] aliases;

        public float sourceWeight = 1.0f;

        /// <summary>
        /// Gets the replacement material for a randomly selected MaterialAlias.
        /// </summary>
        /// <returns>
        /// The replacement material.
        /// </returns>
        public Material GetReplacementMaterial()
        {
            // The source weight takes part in the draw, so the material may stay unchanged; e.g.
            // source 1 with aliases 1 and 2 keeps it 1 time in 4.
            float totalWeight = sourceWeight;
            foreach(MaterialAlias alias in aliases)
            {
                totalWeight += alias.aliasWeight;
            }
            // Float Range may return its upper bound; the fallback at the end covers that case.
            float randomSelection = UnityEngine.Random.Range(0, totalWeight);

            if (randomSelection < sourceWeight)
            {
                return sourceMaterial;
            }

            // Shifts the roll so each alias covers the next slice of [0, totalWeight).
            randomSelection -= sourceWeight;

            foreach(MaterialAlias alias in aliases)
            {
                if (randomSelection < alias.aliasWeight)
                {
                    return alias.replacementMaterial;
                }
                randomSelection -= alias.aliasWeight;
            }
            return sourceMaterial;
        }
    }

	// ------------------
	// INSPECTOR PROPERTIES
	// ------------------
    [SerializeField] private MaterialAliasSet[] _aliasSets;

	// ------------------
	// PUBLIC METHODS
	// ------------------

    /// <summary>
    /// Randomizes the materials on the attached object.
    /// </summary>
    public void Randomize()
    {
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        Dictionary<Material, MaterialAliasSet> materialMap
            = new Dictionary<Material, MaterialAliasSet>();

        Dictionary<Material, Material> replacementMap
            = new Dictionary<Material, Material>();

        foreach (MaterialAliasSet aliasSet in _aliasSets)
        {
            // A later set with the same source material replaces an earlier one.
            materialMap[aliasSet.sourceMaterial] = aliasSet;
        }

        foreach(MeshRenderer renderer in renderers)
        {
            Material[] materials = renderer.sharedMaterials;
            bool changed = false;
            for(int i = 0; i < materials.Length; ++i)
            {
                // An empty material slot has nothing to replace.
                if (materials[i] == null)
                {
                    continue;
                }
                // One draw per source material is reused for every renderer in the hierarchy, so
                // all its uses get the same replacement.
                if (replacementMap.ContainsKey(materials[i]))
                {
                    materials[i] = replacementMap[materials[i]];
                    changed = true;
                }
                else if (materialMap.ContainsKey(materials[i]))
                {
                    MaterialAliasSet aliasSet = materialMap[materials[i]];
                    Material replacementMaterial = aliasSet.GetReplacementMaterial();
                    replacementMap[materials[i]] = replacementMaterial;
                    materials[i] = replacementMaterial;
                    changed = true;
                }
            }
            if (changed)
            {
                // sharedMaterials returns a copy, so edits take effect only on reassignment.
                renderer.sharedMaterials = materials;
            }
        }
    }
}
