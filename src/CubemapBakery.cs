/*
 * Bakes one 128-pixel cubemap per ReflectionTextureTransport under the container's reflectionRoot,
 * in a coroutine that handles one generator per frame. Each cubemap is set as _Cube on the
 * materials of that generator's mesh objects. Baked cubemaps are kept until CleanBakery destroys
 * them, and bakeryWorking is only set to false here, once every generator is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CubemapBakery : MonoBehaviour
{
    public static CubemapBakery instance;

    public bool bakeryWorking;
    List<Cubemap> bakedCubemaps = new List<Cubemap>();

    void Awake()
    {
        instance = this;
    }

    public void StartBakery()
    {
        StartCoroutine(Bake());
    }

    // One generator a frame; each cubemap is seen from the generator without its own object.
    IEnumerator Bake()
    {
        GameObject reflectionRoot = SceneContainer.instance.reflectionRoot;
        // With no reflectionRoot the coroutine ends on its first step, inside StartBakery.
        ReflectionTextureTransport[] generators = reflectionRoot != null ? reflectionRoot.GetComponentsInChildren<ReflectionTextureTransport>() : new ReflectionTextureTransport[0];
        foreach (ReflectionTextureTransport generator in generators)
        {
            if (generator == null)
            {
                continue;
            }
            Camera bakeCamera = new GameObject("CubemapCamera").AddComponent<Camera>();
            bakeCamera.transform.position = generator.transform.position;
            Cubemap cubemap = new Cubemap(128, TextureFormat.RGBA32, false);

            generator.sourceObject.SetActive(false);
            bakeCamera.RenderToCubemap(cubemap);
            generator.sourceObject.SetActive(true);
            Destroy(bakeCamera.gameObject);

            bakedCubemaps.Add(cubemap);
            foreach (GameObject meshObject in generator.meshObjects)
            {
                // sharedMaterial is changed, so every renderer sharing that material gets this
                // cubemap, and a later generator overwrites it.
                meshObject.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_Cube", cubemap);
            }
            yield return null;
        }
        bakeryWorking = false;
    }

    public void CleanBakery()
    {
        foreach (Cubemap cubemap in bakedCubemaps)
        {
            Destroy(cubemap);
        }
        bakedCubemaps.Clear();
    }
}
