/*
 * Builds the whole scene in code, runs it and reports on it. Load stores Build as the builder for
 * scene 0 and loads that scene. Build creates the importer object with its navigation and bakery
 * helpers, the scene container with its managers, the four view objects, the camera path and the
 * canvas widgets, and wires them into the importer's and container's fields. Run steps frames
 * until no coroutine is queued. Describe then reads those same fields through the static instance
 * references to print the loading state, the active views, the poses and the SceneRoot tree.
 */
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The host's part: scene 0 as the Unity scene holds it, the player loop, and what the player shows.
public static class Scene0
{
    /// <summary>
    /// Build copies this into the importer, so it must be set before Load.
    /// </summary>
    public static bool colorPickerActive;

    public static void Load()
    {
        SceneManager.sceneBuilders[0] = Build;
        SceneManager.LoadScene(0);
    }

    // Frames until no coroutine is left running.
    public static void Run()
    {
        // A do-while, so at least one frame always runs, and a coroutine that never ends keeps
        // this looping.
        do
        {
            EngineLoop.Frame();
        }
        while (EngineLoop.runningCoroutines > 0);
    }

    static void Build()
    {
        GameObject importerObject = new GameObject("CADDecorImporter");
        CADDecorImporter importer = importerObject.AddComponent<CADDecorImporter>();
        importerObject.AddComponent<NavigationBaker>();
        importerObject.AddComponent<NavmeshDrawer>();
        // The bakery is a child of the importer object, so destroying that object destroys the
        // bakery too; the container keeps only a reference to its component.
        GameObject bakery = new GameObject("CubemapBakery");
        bakery.transform.parent = importerObject.transform;

        GameObject containerObject = new GameObject("SceneContainer");
        SceneContainer container = containerObject.AddComponent<SceneContainer>();
        containerObject.AddComponent<ViewManager>();
        containerObject.AddComponent<MaterialsManager>();
        container.cubemapBakery = bakery.AddComponent<CubemapBakery>();

        GameObject fps = new GameObject("FPSController");
        fps.AddComponent<NavMeshAgent>();
        // The walk camera is tagged MainCamera, the tag that Camera.main looks for, and
        // MirrorReflection reads Camera.main each frame.
        GameObject eyes = Child("FirstPersonCharacter", fps);
        eyes.AddComponent<Camera>();
        eyes.tag = "MainCamera";
        container.fpsController = fps.transform;
        container.flyCamera = Child("FlyCamera", null).AddComponent<Camera>().transform;
        container.loadingCamera = Child("LoadingCamera", null).AddComponent<Camera>().transform;
        // A plain scene object rather than a prefab asset, so ViewManager can switch it on and off
        // like the other three views.
        importer.VRPlayerPrefab = new GameObject("VRPlayer");
        container.VRCamera = Child("VRCamera", importer.VRPlayerPrefab).AddComponent<Camera>().transform;
        GameObject path = new GameObject("CameraPath");
        container.cameraAnimation = path.AddComponent<Animation>();
        // Disabled, so its Update plays no camera paths until something enables it.
        path.AddComponent<LoopingAnimationsQueue>().enabled = false;

        GameObject canvas = new GameObject("Canvas");
        importer.CanvasToolset = canvas;
        importer.textProgress = Child("Progress", canvas).AddComponent<TextMeshProUGUI>();
        importer.progressBar = Child("ProgressBar", canvas).AddComponent<Image>();
        importer.addressBar = Child("AddressBar", canvas).AddComponent<InputField>();
        importer.examples = Child("Examples", canvas).AddComponent<InputField>();
        importer.loaderUI = Child("LoaderPanel", canvas).AddComponent<LoaderUI>();
        importer.loaderUI.gameObject.SetActive(false);
        importer.WalkButton = Child("WalkButton", canvas);
        importer.FlyButton = Child("FlyButton", canvas);
        importer.grafikaWTle = Child("Background", canvas);
        importer.oldAppVersionAndNewFileFormatNotification = Child("NewFileFormatNotice", canvas);
        importer.oldAppVersionAndNewFileFormatNotification.SetActive(false);
        importer.axis = new GameObject("Axis");

        importer.usedStandardShader = new Material(Shader.Find("Standard"));
        importer.usedTransparentShader = new Material(Shader.Find("Standard Transparent"));
        importer.usedFlatReflectionShader = new Material(Shader.Find("FlatReflection"));
        importer.outline = new Material(Shader.Find("Outline"));
        importer.colorPickerActive = colorPickerActive;
    }

    /// <summary>
    /// A null parent leaves the new object at the top level.
    /// </summary>
    static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent?.transform;
        return child;
    }

    public static string Describe()
    {
        CADDecorImporter importer = CADDecorImporter.instance;
        SceneContainer container = SceneContainer.instance;
        StringBuilder s = new StringBuilder();
        s.AppendLine("Progress: \"" + importer.textProgress.text + "\" " + importer.textProgress.color);
        s.AppendLine("New file format notice: " + (importer.oldAppVersionAndNewFileFormatNotification.activeSelf ? "shown" : "hidden"));
        // These are the same four objects that ViewManager.ShowOnly switches; the line lists those
        // with activeSelf set, so it can name none or more than one.
        GameObject[] views = { container.fpsController.gameObject, container.flyCamera.gameObject, container.loadingCamera.gameObject, importer.VRPlayerPrefab };
        s.AppendLine("View: " + string.Join(", ", views.Where(v => v.activeSelf).Select(v => v.name)));
        s.AppendLine("Start pose: " + container.fpsController.position + " facing " + container.fpsController.rotation.eulerAngles
            + "; VR rig " + importer.VRPlayerPrefab.transform.position + " facing " + importer.VRPlayerPrefab.transform.rotation.eulerAngles);
        if (container.root == null)
        {
            s.AppendLine("No SceneRoot");
            return s.ToString();
        }
        Hierarchy(s, container.root.transform, "");
        // Empty slots are skipped but keep their index, so path i matches the name pathAnimation_i
        // that LoopingAnimationsQueue plays.
        for (int i = 0; i < container.camAnimClips.Length; i++)
        {
            AnimationClip clip = container.camAnimClips[i];
            if (clip != null)
                s.AppendLine("Camera path " + i + ": " + clip.curves["localPosition.x"].length + " keys, " + clip.length + " s");
        }
        foreach (var texture in container.importedTextures)
            s.AppendLine("Texture " + texture.Key + ": " + texture.Value.width + "x" + texture.Value.height);
        foreach (var set in MaterialsManager.instance.colorSets)
            s.AppendLine("Colour set of " + set.Key + ": " + string.Join(", ", set.Value));
        // There are three indices per triangle, so 36 indices print as 12 triangles.
        s.AppendLine("NavMesh: " + NavMesh.CalculateTriangulation().indices.Length / 3 + " triangles");
        return s.ToString();
    }

    /// <summary>
    /// Writes one line per object, depth first in child order, with two more spaces of indent per
    /// level; after the name, tag and layer come only the components present, in a fixed order.
    /// </summary>
    static void Hierarchy(StringBuilder s, Transform t, string indent)
    {
        GameObject g = t.gameObject;
        s.Append(indent + g.name + " [" + g.tag + ", layer " + g.layer + "]");
        // The ?. covers a missing MeshFilter, and the null check covers a filter without a mesh.
        Mesh mesh = g.GetComponent<MeshFilter>()?.sharedMesh;
        if (mesh != null)
            s.Append(" " + mesh.vertices.Length + " vertices, " + mesh.triangles.Length / 3 + " triangles");
        Material material = g.GetComponent<MeshRenderer>()?.sharedMaterial;
        if (material != null)
            s.Append(", material " + material.name + " (" + material.shader.name + ")");
        if (g.GetComponent<MirrorReflection>() != null)
            s.Append(", MirrorReflection");
        ReflectionTextureTransport transport = g.GetComponent<ReflectionTextureTransport>();
        if (transport != null)
            s.Append(", ReflectionTextureTransport of " + string.Join(" ", transport.meshObjects.Select(o => o.name)));
        SphereCollider sphere = g.GetComponent<SphereCollider>();
        if (sphere != null)
            s.Append(", SphereCollider r=" + sphere.radius);
        ChangableMaterial changable = g.GetComponent<ChangableMaterial>();
        if (changable != null)
            s.Append(", ChangableMaterial " + changable.layerName);
        s.AppendLine();
        for (int i = 0; i < t.childCount; i++)
            Hierarchy(s, t.GetChild(i), indent + "  ");
    }
}
