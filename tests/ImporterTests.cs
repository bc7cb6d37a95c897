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

    static string Run(params string[] args) => Log(() => Assert.Equal(0, Program.Main(args)));

    static float[] Key(float ticks, float x = 0) => new float[] { x, 0, 1.7f, 0, 1, 0, ticks };

    // Two objects, the first with two sub-meshes, one texture, one camera path, one colour set.
    static Cpv Scene()
    {
        Cpv cpv = new Cpv();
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
        Assert.Equal(new[] { "ReflectionRoot", "100", "103", "200" }, Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).name));
        Assert.Equal(4, Find("103").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Material material = Find("103").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal((2, 1), (material.GetTexture("_MainTex").width, material.GetTexture("_MainTex").height));
        Assert.Equal(0.5f, material.GetFloat("_GIContrast"));
        Assert.Equal(4f, container.camAnimClips[0].length, 3);
        Assert.True(container.fpsController.gameObject.activeSelf);
        Assert.Equal("(1.00, 0.50, 2.00)", container.fpsController.position.ToString());
        Assert.Equal(6, NavMesh.CalculateTriangulation().indices.Length / 3);
        Assert.Contains("Progress: \"100.00%\"", output);
        Assert.Contains("New file format notice: hidden", output);
        Assert.Contains("Proces [Budowanie Sceny]", output);
        Assert.Contains("Analytics Zbudowana Scena: trojkaty=2, obiekty=2, tekstury=1", output);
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
            UnityEngine.XR.XRDevice.isPresent = UnityEngine.XR.XRSettings.isDeviceActive = false;
        }
        CADDecorImporter importer = CADDecorImporter.instance;
        Assert.True(importer.VRPlayerPrefab.activeSelf);
        Assert.False(SceneContainer.instance.fpsController.gameObject.activeSelf);
        Assert.False(importer.WalkButton.activeSelf);
        Assert.Equal("FlatReflection", Find("300").tag);
        Assert.Null(Find("300").GetComponent<MirrorReflection>());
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
}
