/*
 * Gives a flat mirror a live reflection. Start adds a disabled child camera that renders into a
 * 512 by 512 texture, which the material reads as _ReflectionTex. It takes the plane normal from
 * the mesh's first normal, so the mesh is treated as flat. LateUpdate then moves that camera and
 * renders it by hand once a frame.
 */
using UnityEngine;

public class MirrorReflection : MonoBehaviour
{
    Camera reflectionCamera;
    Vector3 planeNormal;

    void Start()
    {
        RenderTexture reflectionTexture = new RenderTexture(512, 512, 16);
        GameObject cameraObject = new GameObject("MirrorCamera");
        cameraObject.transform.parent = transform;
        reflectionCamera = cameraObject.AddComponent<Camera>();
        reflectionCamera.enabled = false;
        reflectionCamera.targetTexture = reflectionTexture;
        GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_ReflectionTex", reflectionTexture);
        planeNormal = GetComponent<MeshFilter>().sharedMesh.normals[0].normalized;
    }

    // The reflection camera is the main camera mirrored in the plane through the bounds' centre.
    void LateUpdate()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
        {
            return;
        }
        Vector3 center = GetComponent<MeshRenderer>().bounds.center;
        Vector3 position = mainCamera.transform.position;
        Vector3 forward = mainCamera.transform.forward;
        // A camera 3 units above the centre along the normal lands 3 units below it.
        reflectionCamera.transform.position = position - 2 * Vector3.Dot(position - center, planeNormal) * planeNormal;
        reflectionCamera.transform.rotation = Quaternion.LookRotation(forward - 2 * Vector3.Dot(forward, planeNormal) * planeNormal);
        reflectionCamera.Render();
    }
}
