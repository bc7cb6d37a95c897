/*
 * Pairs a source object with the meshes that CubemapBakery gives its cubemap.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReflectionTextureTransport : MonoBehaviour
{
    public GameObject sourceObject;
    public List<GameObject> meshObjects = new List<GameObject>();
}
