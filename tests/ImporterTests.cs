/*
 * xUnit tests that run the program's entry point on generated .cpv files, then inspect the static
 * scene singletons, the navigation mesh and the captured console text. Log redirects Console.Out,
 * where the stub Debug.Log writes, and Run wraps Program.Main so that every run must exit with 0.
 * Console.Out and the singletons are shared by the whole process, so parallel test runs are
 * switched off for the assembly, and each test checks the state left by its own last run.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the example's player, which builds scene 0 anew, and drops a file made here.
public class ImporterTests
{
    /// <summary>
    /// The finally block restores the real console even when the action throws, so a failing
    /// assertion does not capture the output of later tests.
    /// </summary>
    static string Log(Action action)
    {
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>
    /// The exit code is asserted inside the logged action, so a nonzero result fails the test
    /// before any output is returned.
    /// </summary>
    static string Run(params string[] args) => Log(() => Assert.Equal(0, Program.Main(args)));

    /// <summary>
    /// Seven floats per keyframe: six laid out like start, with x set, then the tick count;
    /// zero-tick keys stand where the tests expect paths to be cut.
    /// </summary>
    static float[] Key(float ticks, float x = 0) => new float[] { x, 0, 1.7f, 0, 1, 0, ticks };

    // Two objects, the first with two sub-meshes, one texture, one camera path, one colour set.
    static Cpv Scene()
    {
        Cpv cpv = new Cpv();
        // The keys from tick 1000 to tick 5100, between the two zero-tick keys, give the
        // 4.1-second clip checked below: (5100 - 1000) / 1000.
        cpv.keyframes.AddRange(new[] { Key(0), Key(1000), Key(3000), Key(5000), Key(5100), Key(0) });
        cpv.objects.Add(new Cpv.Obj { hash = 100, quads = { Cpv.Quad(0, 0, 0, 2, false), Cpv.Quad(0, 0, 2, 2, false) } });
        cpv.objects.Add(new Cpv.Obj { hash = 200, layer = "Floor", quads = { Cpv.Quad(3, 0, 0, 2, false) } });
        cpv.colorSets.Add(new[] { 7, 8 });
        return cpv;
    }

    static GameObject Find(string name) => GameObject.Find(name);

    [Fact]
    public void DroppedFileIsBuiltIntoTheScene()
    {
        string output = Run(Scene().Save());
        SceneContainer container = SceneContainer.instance;
        Transform root = container.root.transform;
        // The second sub-mesh of object 100 is expected as its own child named 103, placed after
        // 100 and before 200.
        Assert.Equal(new[] { "ReflectionRoot", "100", "103", "200" }, Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).name));
        Assert.Equal(4, Find("103").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Material material = Find("103").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal((2, 1), (material.GetTexture("_MainTex").width, material.GetTexture("_MainTex").height));
        // 0.5 is the first of the three floats Cpv writes from version 3 on; the version 0 test
        // below expects 0 instead.
        Assert.Equal(0.5f, material.GetFloat("_GIContrast"));
        Assert.Equal(4.1f, container.camAnimClips[0].length, 3);
        Assert.True(container.fpsController.gameObject.activeSelf);
        Assert.Equal("(1.00, 0.50, 2.00)", container.fpsController.position.ToString());
        // Three quads of two triangles each give the six triangles, matching trojkaty=6 in the
        // analytics line.
        Assert.Equal(6, NavMesh.CalculateTriangulation().indices.Length / 3);
        Assert.Contains("Progress: \"100.00%\"", output);
        // Version 4 keeps the notice hidden; NewerFileFormatShowsTheNotice uses 5 to show it.
        Assert.Contains("New file format notice: hidden", output);
        Assert.Contains("Proces [Budowanie Sceny]", output);
        Assert.Contains("Analytics Zbudowana Scena: trojkaty=6, obiekty=2, tekstury=1", output);
    }

    [Fact]
    public void BundledExampleIsBuilt()
    {
        Assert.Contains("Camera path 0", Run("--example"));
        Assert.True(SceneContainer.instance.objectsInScene.Count > 1);
    }

    [Fact]
    public void FileBytesAreBuilt()
    {
        Run("--bytes", Scene().Save());
        Assert.Equal(3, SceneContainer.instance.objectsInScene.Count(o => o != null));
    }

    [Fact]
    public void CancelBuildsSceneZeroAnew()
    {
        Assert.Contains("scene 0 built anew", Run("--cancel", Scene().Save()));
        Assert.Null(Find("SceneRoot"));
        Assert.True(CADDecorImporter.instance);
    }

    [Fact]
    public void HeadsetEndsInTheVRViewFacingTheStartHeading()
    {
        Cpv cpv = new Cpv { start = new float[] { 0, 0, 1.7f, 1, 0, 0 } };
        cpv.objects.Add(new Cpv.Obj { hash = 300, reflection = 100, quads = { Cpv.Quad(0, 0, 5, 4, false) } });
        try
        {
            Run("--vr", cpv.Save());
        }
        finally
        {
            // XRDevice.isPresent and XRSettings.isDeviceActive are static, so they are cleared
            // even when the run fails, keeping later tests without a headset.
            UnityEngine.XR.XRDevice.isPresent = UnityEngine.XR.XRSettings.isDeviceActive = false;
        }
        CADDecorImporter importer = CADDecorImporter.instance;
        Assert.True(importer.VRPlayerPrefab.activeSelf);
        Assert.False(SceneContainer.instance.fpsController.gameObject.activeSelf);
        Assert.False(importer.WalkButton.activeSelf);
        Assert.Equal("FlatReflection", Find("300").tag);
        Assert.Null(Find("300").GetComponent<MirrorReflection>());
        // The start heading (1, 0, 0) is expected to turn the VR player to a yaw of 90 degrees.
        Assert.Equal(90f, importer.VRPlayerPrefab.transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void ColorPickerMarksEveryObjectWithItsLayer()
    {
        Run("--picker", Scene().Save());
        Assert.All(SceneContainer.instance.objectsInScene, o => Assert.Equal(o.name == "200" ? "Floor" : "Walls", o.GetComponent<ChangableMaterial>().layerName));
    }

    [Fact]
    public void NewerFileFormatShowsTheNotice()
    {
        Cpv cpv = Scene();
        cpv.version = 5;
        Assert.Contains("New file format notice: shown", Run(cpv.Save()));
    }

    [Fact]
    public void ReflectorsGetTheirKindAndObjectsTheirLayer()
    {
        Cpv cpv = new Cpv();
        // Object 1 is a vertical 3-unit quad with full reflection and flatVertical set, expected
        // as a Mirror on layer 4; object 2 is a flat 4-unit reflector expected as FlatReflection.
        cpv.objects.Add(new Cpv.Obj { hash = 1, reflection = 255, flatVertical = 1, quads = { Cpv.Quad(0, 0, 0, 3, true) } });
        cpv.objects.Add(new Cpv.Obj { hash = 2, reflection = 100, quads = { Cpv.Quad(0, 0, 5, 4, false) } });
        // Objects 3 and 4 are adjacent half-unit quads expected to share one cubemap named after
        // the first; object 5, ten units away, gets its own, so the reflection root has two
        // children.
        cpv.objects.Add(new Cpv.Obj { hash = 3, reflection = 100, quads = { Cpv.Quad(10, 0, 10, 0.5f, false) } });
        cpv.objects.Add(new Cpv.Obj { hash = 4, reflection = 100, quads = { Cpv.Quad(10.5f, 0, 10, 0.5f, false) } });
        cpv.objects.Add(new Cpv.Obj { hash = 5, reflection = 100, quads = { Cpv.Quad(20, 0, 20, 0.5f, false) } });
        // Object 6 has no albedo texture, alpha 128 and collider 0; it is expected transparent and
        // untextured, and is left out of the navigation mesh, so five quads give 5 * 2 triangles.
        cpv.objects.Add(new Cpv.Obj { hash = 6, albedo = -1, alpha = 128, collider = 0, quads = { Cpv.Quad(30, 0, 30, 1, false) } });
        Run(cpv.Save());

        Assert.Equal(("Mirror", 4), (Find("1").tag, Find("1").layer));
        Assert.NotNull(Find("1").GetComponent<MirrorReflection>());
        Assert.Equal("FlatReflection", Find("2").tag);
        Assert.NotNull(Find("2").GetComponent<MirrorReflection>());
        Assert.Equal(new[] { "3", "4" }, Find("CUBEMAP_3").GetComponent<ReflectionTextureTransport>().meshObjects.Select(o => o.name));
        Assert.Equal(new[] { "5" }, Find("CUBEMAP_5").GetComponent<ReflectionTextureTransport>().meshObjects.Select(o => o.name));
        Assert.Equal(2, SceneContainer.instance.reflectionRoot.transform.childCount);
        Texture cube = Find("3").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_Cube");
        Assert.True(cube is Cubemap);
        Assert.Same(cube, Find("4").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_Cube"));
        Assert.NotSame(cube, Find("5").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_Cube"));

        Material transparent = Find("6").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(("Untagged", 8, "Standard Transparent"), (Find("6").tag, Find("6").layer, transparent.shader.name));
        Assert.Null(Find("6").GetComponent<MirrorReflection>());
        Assert.Null(transparent.GetTexture("_MainTex"));
        Assert.Equal((3f, 0, 3000, true), (transparent.GetFloat("_Mode"), transparent.GetInt("_ZWrite"), transparent.renderQueue, transparent.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON")));
        Material opaque = Find("3").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal((0f, 1, -1, false), (opaque.GetFloat("_Mode"), opaque.GetInt("_ZWrite"), opaque.renderQueue, opaque.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON")));
        Assert.Equal(5 * 2, NavMesh.CalculateTriangulation().indices.Length / 3);
    }

    [Fact]
    public void FileWithoutMarkerIsReadFromItsFirstByte()
    {
        Run(Scene().Save());
        Cpv old = Scene();
        old.version = 0;
        // The output of the second load is discarded; only the resulting scene is checked.
        Log(() =>
        {
            CADDecorImporter.instance.LoadDroppedFile(old.Save());
            Scene0.Run();
        });
        Assert.Equal(3, SceneContainer.instance.objectsInScene.Count);
        // The version 0 file carries neither the collider field nor the closing floats, yet object
        // 200 is still expected on layer 8, with a _GIContrast of 0.
        Assert.Equal(8, Find("200").layer);
        Assert.Equal(0f, Find("200").GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_GIContrast"));
    }

    [Fact]
    public void BadCountStopsTheBuildAndTheHostGoesOn()
    {
        foreach (int count in new[] { -1, 1000 })
        {
            byte[] bytes = Scene().Bytes();
            // Offset 29 skips the 'd' byte, the version int and six start floats, landing on the
            // keyframe count; -1 and 1000 are both expected to log InvalidDataException while Main
            // still exits with 0.
            BitConverter.GetBytes(count).CopyTo(bytes, 1 + 4 + 6 * 4);
            string output = Run(Cpv.Save(bytes));
            Assert.Contains("InvalidDataException", output);
            Assert.Empty(SceneContainer.instance.objectsInScene);
        }
    }

    [Fact]
    public void CameraPathsAreCutAtMarkersAndThinned()
    {
        Cpv cpv = Scene();
        cpv.keyframes.Clear();
        // Keys at ticks 2000 and 3000 are expected to be thinned out. Times count from the first
        // key after a marker, so 1000 becomes 0 and 3100 becomes 2.1. The two adjacent markers
        // give a null clip, and the last path starts at tick 500.
        cpv.keyframes.AddRange(new[] { Key(0), Key(1000, 1), Key(2000, 2), Key(2600, 3), Key(3000, 4), Key(3100), Key(0), Key(0), Key(500, 5), Key(2500, 6), Key(2600) });
        Run(cpv.Save());
        AnimationClip[] clips = SceneContainer.instance.camAnimClips;
        Assert.Equal(3, clips.Length);
        Keyframe[] first = clips[0].curves["localPosition.x"].keys;
        Assert.Equal(new[] { 0, 1.6, 2.1 }, first.Select(k => Math.Round(k.time, 3)));
        Assert.Equal(new[] { 1f, 3, 0 }, first.Select(k => k.value));
        Assert.Null(clips[1]);
        Assert.Equal(new[] { 0, 2.0, 2.1 }, clips[2].curves["localPosition.x"].keys.Select(k => Math.Round(k.time, 3)));
        Assert.True(SceneContainer.instance.cameraAnimation.IsPlaying("pathAnimation_0"));
    }

    [Fact]
    public void ColourSetIdsReachEachObjectAndItsSubMeshes()
    {
        Cpv cpv = Scene();
        cpv.colorSets.Add(new[] { 9, 10 });
        Run(cpv.Save());
        var colorSets = MaterialsManager.instance.colorSets;
        // The first object takes the first id of each colour set and the second object the second,
        // after a leading 1; sub-mesh 103 gets the same list as object 100.
        Assert.Equal(new[] { 1, 7, 9 }, colorSets[100]);
        Assert.Equal(new[] { 1, 7, 9 }, colorSets[103]);
        Assert.Equal(new[] { 1, 8, 10 }, colorSets[200]);
    }
}
