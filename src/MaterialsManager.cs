using System.Collections.Generic;
using UnityEngine;

public class MaterialsManager : MonoBehaviour
{
    public static MaterialsManager instance;

    public List<MaterialData> materialsDataContainer = new List<MaterialData>();
    // Object id -> { albedo texture id, then its id in each colour set }.
    public Dictionary<uint, List<int>> colorSets = new Dictionary<uint, List<int>>();

    public class MaterialData
    {
        public string layerName;
        public int matTextureAlbedoID, matTextureNormalID, matTextureLMapFrontID, matTextureMaskID;
        public List<uint> objectIDHashes;
        public int isTiledSurface, matAmbientAmount, matAlphaAmount, matSmoothnessAmount, matReflectionAmount;
        public int matGlossyAmount, matNormalAmount, texLMapWidth, texLMapHeight, matEmissionAmount;
        public Color32 matEmissionColor;
        public int flatReflectionHorizontal, flatReflectionVertical, collider;
    }

    void Awake()
    {
        instance = this;
    }

    // Called once for each sub-mesh with the same data; the last id is the object just built.
    public void AddMaterial(MaterialData data, bool colorSet)
    {
        if (!materialsDataContainer.Contains(data))
        {
            materialsDataContainer.Add(data);
        }
        if (colorSet)
        {
            colorSets[data.objectIDHashes[data.objectIDHashes.Count - 1]] = new List<int> { data.matTextureAlbedoID };
        }
    }
}
