/*
 * Holds per-scene state, shared through the static instance set in Awake: the rig and camera
 * references that Scene0.Build wires, the root objects, the camera path clips, textures by id and
 * registered objects. ResetScene empties the collections and the global Layers table but leaves
 * the object references and the objects themselves alone.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneContainer : MonoBehaviour
{
    public static SceneContainer instance;

    public GameObject root;
    public GameObject reflectionRoot;
    public Transform fpsController;
    public Transform flyCamera;
    public Transform loadingCamera;
    public Transform VRCamera;
    public Animation cameraAnimation;
    public AnimationClip[] camAnimClips = new AnimationClip[0];
    public Dictionary<int, Texture2D> importedTextures = new Dictionary<int, Texture2D>();
    public List<GameObject> objectsInScene = new List<GameObject>();
    public int colorSetCount;
    public CubemapBakery cubemapBakery;

    void Awake()
    {
        instance = this;
    }

    public void RegisterObject(GameObject go)
    {
        objectsInScene.Add(go);
    }

    public void ResetScene()
    {
        importedTextures.Clear();
        objectsInScene.Clear();
        camAnimClips = new AnimationClip[0];
        colorSetCount = 0;
        Layers.layers.Clear();
    }
}
