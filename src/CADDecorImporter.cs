/*
 * Loads a binary scene file and turns it into a Unity scene of meshes, materials, camera paths,
 * reflection generators and a baked navmesh, showing progress from 0 to 100 percent. A load starts
 * from a dropped file path, a fixed example file or a byte array. Each of these calls ResetScene
 * first and then runs BuildScene as a coroutine, which reads the header, start pose, camera
 * keyframes, objects, lights, textures, colour sets and post-process values in that fixed order
 * from one BinaryReader over the shared byte array fs. BuildScene then starts
 * AssignMaterialsToObjects, which finds each built object by its numeric name, picks a reflection
 * type and material, waits for the cubemap bakery, bakes navigation and switches to VR or walking
 * view. Progress is split into bands: download 0–20, objects 20–40, textures 40–60, materials
 * 60–80, then bakery and navmesh up to 100.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;

public class CADDecorImporter : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the first importer; any later copy destroys its own GameObject.
    /// </summary>
    public static CADDecorImporter instance;

    System.Version currentAppVersion;

    [Header("Shadery")]
    public Material usedStandardShader;
    public Material usedTransparentShader;
    public Material usedFlatReflectionShader;
    public Material outline;

    [Header("Generowanie sceny")]
    public bool saveSceneToDisk;
    public bool colorPickerActive = false;
    /// <summary>
    /// Highest file format version this code reads. BuildScene shows
    /// oldAppVersionAndNewFileFormatNotification when a file declares a higher one, but it still
    /// parses that file with the layout known here.
    /// </summary>
    int currentFileFormatVersion = 4;
    public float diagonalTresholdForColliders = 2;
    /// <summary>
    /// Minimum bounds diagonal a horizontal reflective surface needs to get a flat reflection
    /// instead of a cubemap.
    /// </summary>
    public float keyReflectionTreshold = 5;
    /// <summary>
    /// Used three ways in AssignMaterialsToObjects: as the search radius for an existing cubemap
    /// generator near an object, as the trigger radius of a new generator, and as the minimum
    /// bounds diagonal for a vertical surface to become a mirror.
    /// </summary>
    public float cubemapRadarRadius = 1;
    public bool startAsInteractiveCamera = true;

    private int objectsCount, vertsCount, triCount;
    /// <summary>
    /// Running count of bytes consumed, kept beside binaryStream. The reads themselves follow the
    /// reader's own position, and binPosition is never used to seek.
    /// </summary>
    private int binPosition;
    /// <summary>
    /// binPosition as it stood after the last sub-mesh that was built. BuildScene copies it back
    /// after the object and light sections.
    /// </summary>
    private int afterBuildingPosition;
    /// <summary>
    /// Whole scene file in memory. BuildScene wraps it in a MemoryStream, and ResetScene drops it.
    /// </summary>
    private byte[] fs;

    /// <summary>
    /// Reader over fs while BuildScene runs. Every Read helper in this class pulls from it in
    /// sequence, so the order of calls is the file layout.
    /// </summary>
    private BinaryReader binaryStream;
    
    [Header("Interfejs")]
    public TextMeshProUGUI textProgress;
    public InputField addressBar;
    public InputField examples;
    public Image progressBar;
    public GameObject CanvasToolset;
    public LoaderUI loaderUI;
    public GameObject WalkButton;
    public GameObject FlyButton;
    public GameObject VRPlayerPrefab;
    public GameObject grafikaWTle;
    public GameObject oldAppVersionAndNewFileFormatNotification;

    [Header("Debug")]
    public GameObject axis;

    [SerializeField]
    private Vector3 startPoint;
    [SerializeField]
    private Quaternion startRotation;
    private int sceneTrisCount;
    private int sceneTexturesCount;
    /// <summary>
    /// Post-process values. They are read only for format versions above 2, and
    /// AssignMaterialsToObjects passes them to each material under the same version test.
    /// </summary>
    float GIContrast;
    float GIMultipler;
    float globalAmbient;
    float StartBuildingTime;
    string processName;
    /// <summary>
    /// Version from the file header, or 0 for files without the 'd' marker. Versions above 1 add
    /// the collider field, and versions above 2 add the post-process values.
    /// </summary>
    int fileFormatVersion;

    /// <summary>
    /// Keeps the first importer as instance, and a later one destroys its GameObject.
    /// Application.version must parse as a System.Version such as 1.2.3, or the constructor throws.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        currentAppVersion = new System.Version(Application.version);
    }

    public int CurrentFileFormatVersion
    {
        get
        {
            return currentFileFormatVersion;
        }

    }

    /// <summary>
    /// Chooses VR or desktop at start-up from whether an XR device is present and active. VR hides
    /// the walk and fly buttons; desktop disables the VR player rig. The same check is sent as an
    /// analytics event.
    /// </summary>
    void Start()
    {
        Screen.fullScreen = false;
        if (XRDevice.isPresent && XRSettings.isDeviceActive)
        {
            XRSettings.enabled = true;
            SceneContainer.instance.GetComponent<ViewManager>().SwitchToVR();
            WalkButton.SetActive(false);
            FlyButton.SetActive(false);
        }
        else
        {
            XRSettings.enabled = false;
            VRPlayerPrefab.SetActive(false);
        }

		Analytics.CustomEvent("VR-Device?", new Dictionary<string, object>
		{
            {"version", XRDevice.isPresent && XRSettings.isDeviceActive }
		});
    }

    /// <summary>
    /// Returns the seconds of Time.time since StopwatchStart, logs them with the process name and
    /// sends triangle, object and texture counts to analytics. Time.time only advances between
    /// frames, so this measures the span across frames; for example, a start at 3.0 and a stop at
    /// 7.5 give 4.5.
    /// </summary>
    public float StopwatchStop()
    {
        float ct = Time.time - StartBuildingTime;
        Debug.Log("Proces [" + processName + "] zajął " + ct + "s.");
		Analytics.CustomEvent("Zbudowana Scena", new Dictionary<string, object>
		{
            {"trojkaty", sceneTrisCount },
            {"obiekty", objectsCount },
            {"tekstury", SceneContainer.instance.importedTextures.Count }
		});
        return ct;
    }
    /// <summary>
    /// Records the label and start time that StopwatchStop reads.
    /// </summary>
    public void StopwatchStart(string _processName)
    {
        processName = _processName;
        StartBuildingTime = Time.time;
    }

    internal void LoadDroppedFile(string @file)
    {
        StartCoroutine(LoadDropBin(@file));
    }
    public void StartLoading()
    {
        StartCoroutine(LoadBin());
    }

    /// <summary>
    /// Active download. It is non-null only while a file is being fetched or after a failed fetch,
    /// and Update reads it to draw the 0–20% band.
    /// </summary>
    WWW www;
    string path;

    void Update()
    {
        if (www != null)
        {
            if (!www.isDone)
            {
                textProgress.text = Math.Round(20 * www.progress, 2).ToString("0.00") + "%";
                progressBar.fillAmount = 0.20f * www.progress;
                return;
            }
            if (www.error != null)
            {
                textProgress.color = Color.red;
                return;
            }
            textProgress.text = "";
        }
    }
    /// <summary>
    /// Disposes any download and reloads scene index 0, which discards everything built so far.
    /// </summary>
    public void CancelLoading()
    {
        if (www != null)
            www.Dispose();
        SceneManager.LoadScene(0);
    }
    /// <summary>
    /// Fetches the file through WWW and waits for it. On error the coroutine stops after
    /// ResetScene, leaving an empty scene. On success the bytes move into fs, and the request is
    /// disposed and set to null so Update stops drawing download progress. The stopwatch then
    /// starts, loaderUI is prepared and BuildScene runs as its own coroutine.
    /// </summary>
    IEnumerator LoadDropBin(string _path)
    {
        ResetScene();
        textProgress.text = "";
        path = "file://" + _path;
        Debug.Log("Path: " + path);
        grafikaWTle.SetActive(false);
        
        www = new WWW(path);
        yield return www;
        if (www.error != null)
            yield break;
        fs = www.bytes;
        www.Dispose();
        www = null;
        StopwatchStart("Budowanie Sceny");
        loaderUI.Prepare();
        StartCoroutine(BuildScene());
        yield break;
    }

    /// <summary>
    /// Same sequence as LoadDropBin, but for a fixed example file under Application.dataPath, and
    /// without hiding the background graphic or preparing loaderUI.
    /// </summary>
    IEnumerator LoadBin()
    {
        ResetScene();
        textProgress.text = "";

        path = "file://" + Application.dataPath + "/ExampleBins/VR2.cpv";
        Debug.Log("Path: " + path);

        www = new WWW(path);
        yield return www;
        if (www.error != null)
            yield break;
        fs = www.bytes;
        www.Dispose();
        www = null;
        StopwatchStart("Budowanie Sceny");
        StartCoroutine(BuildScene());
        yield break;
    }

    /// <summary>
    /// Builds from bytes already in memory, with no download step. StartCoroutine runs BuildScene
    /// only up to its first yield, so the StartBakery call here happens before any object is built;
    /// AssignMaterialsToObjects starts the bakery again once the materials are set.
    /// </summary>
    public void LoadLocal(byte[] binaryFile)
    {
        Debug.Log("LocalLoad()");
        ResetScene();
        textProgress.text = "";

        fs = binaryFile;
        StartCoroutine(BuildScene());
        gameObject.GetComponentInChildren<CubemapBakery>().StartBakery();
    }

    /// <summary>
    /// Clears what a previous load left behind: the scene container, navigation data and its drawn
    /// mesh, any pending download, the reader, the file bytes, the counters, the old root, the
    /// material data and the cubemap bakery.
    /// </summary>
    private void ResetScene()
    {
        SceneContainer.instance.ResetScene();
        GetComponent<NavigationBaker>().ClearNavigationData();
        GetComponent<NavmeshDrawer>().isRendered = false;
        GetComponent<NavmeshDrawer>().DestroyNavMeshGameObject();
        System.GC.Collect();

        if (www != null)
            www.Dispose();
        binaryStream = null;
        fs = null;
        sceneTrisCount = 0;
        sceneTexturesCount = 0;
        binPosition = 0;
        // Destroy takes effect at the end of the frame. BuildScene yields one frame before
        // creating the new root, so the old root is gone by the time it continues.
        if (SceneContainer.instance.root != null)
        {
            Destroy(SceneContainer.instance.root.gameObject);
        }
        MaterialsManager.instance.materialsDataContainer.Clear();
        CubemapBakery.instance.CleanBakery();
    }

    /// <summary>
    /// Parses fs in one sequential pass: an optional 'd' marker with an int32 version, the start
    /// point and look direction, camera keyframes, objects, lights, textures, colour sets, and for
    /// versions above 2 the post-process floats. It yields every 20 objects or textures to update
    /// the bar, and once the reader is disposed it hands over to AssignMaterialsToObjects. If
    /// ReadCount rejects a count, the InvalidDataException ends this coroutine.
    /// </summary>
    IEnumerator BuildScene()
    {
        progressBar.fillAmount = 0.2f;
        yield return null;
        // Fresh root for this load. Every built mesh is parented to it and ResetScene destroys it,
        // and the reflection generators sit under reflectionRoot inside it.
        SceneContainer.instance.root = new GameObject("SceneRoot");
        SceneContainer.instance.reflectionRoot = new GameObject("ReflectionRoot");
        SceneContainer.instance.reflectionRoot.transform.parent = SceneContainer.instance.root.transform;
        binPosition = 0;

        MemoryStream ms = new MemoryStream(fs);

        using (binaryStream = new BinaryReader(ms))
        {
            // Version of file format

            if (binaryStream.ReadByte() == (byte)'d')
            {
                // A leading byte 'd' marks a versioned file and is followed by an int32 version.
                fileFormatVersion = binaryStream.ReadInt32();
            }
            else
            {
                // A file without the marker starts directly with the start point, so the reader
                // rewinds to byte 0 and the file is treated as version 0.
                binaryStream.BaseStream.Position = 0;
                fileFormatVersion = 0;
            }

            // A newer format only raises a notice; parsing continues with the layout this code
            // knows.
            if(fileFormatVersion > CurrentFileFormatVersion)
            {
                oldAppVersionAndNewFileFormatNotification.SetActive(true);
            }

            // start rotation startpoint
            float x = binaryStream.ReadSingle();
            float y = binaryStream.ReadSingle();
            float z = binaryStream.ReadSingle();
            // The file gives x, y, z, but the second and third values go to Unity's z and y,
            // swapping those axes; for example, file (1, 2, 3) becomes (1, 3, 2). The look
            // direction below is swapped the same way.
            startPoint = new Vector3(x, z, y);

            float rx = binaryStream.ReadSingle();
            float ry = binaryStream.ReadSingle();
            float rz = binaryStream.ReadSingle();
            Vector3 startLookAt = new Vector3(rx, rz, ry);
            Debug.Log("Startpoint rotation: " + startLookAt.ToString());
            // LookRotation treats the value as a direction, not a target point, and uses world up.
            startRotation = Quaternion.LookRotation(startLookAt);

            SetInitPositionAndRotation();
            
            // binPosition counts 24 bytes here; the marker and version bytes are not included.
            binPosition += 6 * 4; // 24 bajty wczytane ;

            Debug.Log("StartPointFPS: " + SceneContainer.instance.fpsController.position);
            Debug.Log("StartPointVR: " + SceneContainer.instance.VRCamera.position);

            // keyframes for camera animation paths
            int keyframesLen = ReadCount(7 * 4);
            binPosition += 4;
            Debug.Log("klatki: " + keyframesLen.ToString());
            if (keyframesLen > 0)
            {
                List<float[]> cameraAnimKeyframes = new List<float[]>();
                for (int i = 0; i < keyframesLen; i++)
                {
                    // File y goes into slot 2 and file z into slot 1, the same axis swap used for
                    // the start point. The look direction stays in file order until
                    // MakeAnimatorFromRawKeyframes swaps it. Slot 6 is always 0, and slot 7 holds
                    // ticks that later become clip time.
                    float[] coordsArr = new float[8];
                    coordsArr[0] = binaryStream.ReadSingle(); // x
                    coordsArr[2] = binaryStream.ReadSingle(); // y
                    coordsArr[1] = binaryStream.ReadSingle(); // z
                    coordsArr[3] = binaryStream.ReadSingle(); // lookAt x
                    coordsArr[4] = binaryStream.ReadSingle(); // lookAt y
                    coordsArr[5] = binaryStream.ReadSingle(); // lookAt z
                    coordsArr[6] = 0;
                    coordsArr[7] = binaryStream.ReadSingle(); // ticks
                    binPosition += 7 * 4;
                    cameraAnimKeyframes.Add(coordsArr);
                }
                // znajdz kluczowe przesuniecia kamery - 0 - poczatek klatki animacyjnej
                List<int> queueIndexes = new List<int>();
                int idx = 0;
                foreach (var c in cameraAnimKeyframes)
                {
                    // A keyframe with ticks of 0 marks the start of a new camera path. Paths are
                    // cut between consecutive markers; the last one runs to the end.
                    if (c[7] == 0)
                    {
                        queueIndexes.Add(idx);
                    }
                    idx++;
                }
                // Stworz animacje na podstawie kluczowych klatek animacyjnych
                SceneContainer.instance.camAnimClips = new AnimationClip[queueIndexes.Count];
                List<float[]> cameraAnimKeyframesBuffor = new List<float[]>();

                
                // Example: ticks 0, 100, 1600, 0, 500 give markers at 0 and 3, so path 0 uses
                // frames 0–2 (count 3) and path 1 uses frames 3–4 (count 2). Frames before the
                // first marker belong to no path, and a file with no zero ticks gives an empty
                // clip array.
                for (int i = 0; i < queueIndexes.Count; i++)
                {
                    int startFrame = queueIndexes[i];
                    int framesCount = (i + 1 < queueIndexes.Count ? queueIndexes[i + 1] : cameraAnimKeyframes.Count) - queueIndexes[i];
                    // A marker with no frames after it gives no path; its slot stays empty.
                    if (framesCount < 2)
                        continue;

                    // GetRange returns a new list over the same arrays.
                    // MakeAnimatorFromRawKeyframes can therefore drop the marker without touching
                    // cameraAnimKeyframes, but its in-place time rewrite does change the shared
                    // arrays.
                    cameraAnimKeyframesBuffor = cameraAnimKeyframes.GetRange(startFrame, framesCount);
                    SceneContainer.instance.camAnimClips[i] = MakeAnimatorFromRawKeyframes(cameraAnimKeyframesBuffor);
                    // Clips added to a legacy Animation component must be marked legacy. Each clip
                    // is registered as pathAnimation_ followed by its marker index.
                    SceneContainer.instance.camAnimClips[i].legacy = true;
                    SceneContainer.instance.cameraAnimation.AddClip(SceneContainer.instance.camAnimClips[i], "pathAnimation_" + i);
                }
                // Enabled whenever the file has at least one keyframe, even if every path was
                // skipped.
                SceneContainer.instance.cameraAnimation.GetComponent<LoopingAnimationsQueue>().enabled = true;
            }

            // The object count is read without ReadCount; zero or a negative value skips the loop.
            int objects = binaryStream.ReadInt32();
            binPosition += 4;
            Debug.Log("Objects count: " + objects);
            // objectsCount must be set before the loop, because sub-mesh names and ReadColorSets
            // both use it.
            objectsCount = objects;

            int currObject = 0;
            while (currObject < objects)
            {
                // Each call reads one whole object record, including all its sub-meshes, and
                // leaves the reader at the next record.
                BuildSingleObjectFromBytes(binPosition);

                // Yields on every 20th object so the bar can redraw, including object 0. For
                // example, with 100 objects, object 40 shows 20 + 0.4 × 20 = "28.00%" with fill
                // 0.28.
                if (currObject % 20 == 0)
                {
                    textProgress.text = (20 + (float)currObject / objects * 20).ToString("0.00") + "%";
                    progressBar.fillAmount = 0.2f + ((float)currObject / objects * 0.2f);
                    yield return null;
                }
                ++currObject;
            }
            textProgress.text = "40.00%";
            progressBar.fillAmount = 0.40f;
            yield return null;

            int lightCount = binaryStream.ReadInt32();
            binPosition = afterBuildingPosition;

            // Each BuildLight call reads one 49-byte light record, which leaves the reader at the
            // texture count.
            for (int i = 0; i < lightCount; i++)
                BuildLight(binPosition);

            // Texture count. Each BuildTextures call reads one image record with its own length
            // prefix.
            int materialsCount = binaryStream.ReadInt32();
            binPosition = afterBuildingPosition;

            currObject = 0;
            while (currObject < materialsCount)
            {
                BuildTextures();

                // The same every-20 yield, here over the 40–60% band. With 0 textures the loop
                // never runs, so the division is never evaluated.
                if (currObject % 20 == 0)
                {
                    textProgress.text = (40 + (float)currObject / materialsCount * 20).ToString("0.00") + "%";
                    progressBar.fillAmount = 0.4f + ((float)currObject / materialsCount * 0.2f);
                    yield return null;
                }
                ++currObject;
            }
            textProgress.text = "60.00%";
            progressBar.fillAmount = 0.60f;
            yield return null;

            // Colour sets hold objectsCount ids per set, so they depend on the object section
            // having been read first.
            ReadColorSets();

            // Post-process floats exist only from format 3 on. For older files the three fields
            // keep their earlier values, and AssignMaterialsToObjects does not pass them to
            // materials.
            if(fileFormatVersion > 2)
            {
                ReadPostprocessParameters();
            }

        }
        // Runs after the using block, so the reader is already disposed; material assignment only
        // uses data collected above.
        StartCoroutine(AssignMaterialsToObjects());
        yield break;
    }

    /// <summary>
    /// Places the walking controller, the fly camera and the VR rig 1.2 units below the start
    /// point, and the loading camera exactly at it, all facing startRotation. The VR rig keeps only
    /// the yaw, so it stays level: a start looking 30° down and 90° right turns the rig by 90°
    /// only. Called after the header is read and again at the end of a non-VR load.
    /// </summary>
    public void SetInitPositionAndRotation()
    {

        Vector3 offset = Vector3.up * 1.2f;
        // The NavMeshAgent is off during the move so it does not hold the controller at its old
        // navmesh position; it is turned back on afterwards.
        SceneContainer.instance.fpsController.GetComponent<NavMeshAgent>().enabled = false;
        SceneContainer.instance.fpsController.position = startPoint - offset;
        SceneContainer.instance.fpsController.rotation = startRotation;
        SceneContainer.instance.fpsController.transform.GetChild(0).transform.rotation = startRotation;
        SceneContainer.instance.flyCamera.position = startPoint - offset;
        SceneContainer.instance.flyCamera.rotation = startRotation;
        SceneContainer.instance.fpsController.GetComponent<NavMeshAgent>().enabled = true;
        SceneContainer.instance.loadingCamera.position = startPoint;
        SceneContainer.instance.loadingCamera.rotation = startRotation;
        // VR

        VRPlayerPrefab.transform.position = startPoint - offset;
        VRPlayerPrefab.transform.rotation = Quaternion.Euler(0, startRotation.eulerAngles.y, 0);
    }

    /// <summary>
    /// Turns one path's keyframes into a looping legacy clip on the animated object's own
    /// transform. The first entry is the zero-tick marker and is dropped, and the next entry sets
    /// time zero. Later frames are kept only once at least 1500 ticks have passed since the last
    /// kept frame, and the final frame is always kept. Kept times become (ticks − first ticks) ×
    /// 0.001. The caller passes at least two entries, so one remains after the marker is removed.
    /// </summary>
    AnimationClip MakeAnimatorFromRawKeyframes(List<float[]> cameraAnimKeyframes)
    {
        int minDiffTicks = 1500;
        cameraAnimKeyframes.RemoveAt(0);
        float refTicks = cameraAnimKeyframes[0][7];

        float prevTicks = refTicks;
        List<float[]> reducedFPS = new List<float[]>();
        reducedFPS.Add(cameraAnimKeyframes[0]);
        // Overwrites slot 7 in place. refTicks and prevTicks were taken beforehand, so the raw
        // ticks are not needed again.
        reducedFPS[reducedFPS.Count - 1][7] = (cameraAnimKeyframes[0][7] - refTicks) * 0.001f;

        // Example with ticks 100, 900, 1700, 2000, 3500 after the marker: 100 becomes 0; 900 is
        // only 800 after 100 and is dropped; 1700 is kept at 1.6; 2000 is 300 after 1700 and is
        // dropped; 3500 is last and kept at 3.4.
        for (int i = 1; i < cameraAnimKeyframes.Count(); i++)
        {
            if (i == cameraAnimKeyframes.Count() - 1)
            {
                reducedFPS.Add(cameraAnimKeyframes[i]);
                reducedFPS[reducedFPS.Count - 1][7] = (cameraAnimKeyframes[i][7] - refTicks) * 0.001f;
                break;
            }

            if (cameraAnimKeyframes[i][7] - prevTicks >= minDiffTicks)
            {
                reducedFPS.Add(cameraAnimKeyframes[i]);
                // prevTicks must take the raw ticks before the following statement overwrites slot
                // 7 with clip time.
                prevTicks = cameraAnimKeyframes[i][7];
                reducedFPS[reducedFPS.Count - 1][7] = (cameraAnimKeyframes[i][7] - refTicks) * 0.001f;
            }
        }

        AnimationCurve positionPathCurveX = new AnimationCurve();
        AnimationCurve positionPathCurveY = new AnimationCurve();
        AnimationCurve positionPathCurveZ = new AnimationCurve();

        AnimationCurve rotationPathCurveQx = new AnimationCurve();
        AnimationCurve rotationPathCurveQy = new AnimationCurve();
        AnimationCurve rotationPathCurveQz = new AnimationCurve();
        AnimationCurve rotationPathCurveQw = new AnimationCurve();

        for (int i = 0; i < reducedFPS.Count; i++)
        {
            // konwertuj 3 koordynaty kierunków w 4 koordynaty kwaternionów
            positionPathCurveX.AddKey(reducedFPS[i][7], reducedFPS[i][0]);
            positionPathCurveY.AddKey(reducedFPS[i][7], reducedFPS[i][1]);
            positionPathCurveZ.AddKey(reducedFPS[i][7], reducedFPS[i][2]);

            // Passing slots 3, 5, 4 applies the same y/z swap as the positions before the
            // direction becomes a rotation with world up.
            Quaternion rotationToQ = Quaternion.LookRotation(new Vector3(reducedFPS[i][3], reducedFPS[i][5], reducedFPS[i][4]));

            // Each quaternion component gets its own curve, keyed at the same time as the position
            // keys.
            Keyframe rqx = new Keyframe(reducedFPS[i][7], rotationToQ.x);
            Keyframe rqy = new Keyframe(reducedFPS[i][7], rotationToQ.y);
            Keyframe rqz = new Keyframe(reducedFPS[i][7], rotationToQ.z);
            Keyframe rqw = new Keyframe(reducedFPS[i][7], rotationToQ.w);

            rotationPathCurveQx.AddKey(rqx);
            rotationPathCurveQy.AddKey(rqy);
            rotationPathCurveQz.AddKey(rqz);
            rotationPathCurveQw.AddKey(rqw);
        }

        AnimationClip newAnimation = new AnimationClip();

        // An empty path binds the curves to the Transform of the object that plays the clip.
        newAnimation.SetCurve("", typeof(Transform), "localPosition.x", positionPathCurveX);
        newAnimation.SetCurve("", typeof(Transform), "localPosition.y", positionPathCurveY);
        newAnimation.SetCurve("", typeof(Transform), "localPosition.z", positionPathCurveZ);
        newAnimation.SetCurve("", typeof(Transform), "localRotation.x", rotationPathCurveQx);
        newAnimation.SetCurve("", typeof(Transform), "localRotation.y", rotationPathCurveQy);
        newAnimation.SetCurve("", typeof(Transform), "localRotation.z", rotationPathCurveQz);
        newAnimation.SetCurve("", typeof(Transform), "localRotation.w", rotationPathCurveQw);
        // EnsureQuaternionContinuity flips key signs where needed, so interpolation between keys
        // takes the short way round.
        newAnimation.EnsureQuaternionContinuity();

        newAnimation.wrapMode = WrapMode.Loop;
        newAnimation.frameRate = 10;

        return newAnimation;
    }

    /// <summary>
    /// Reads one object record and creates one GameObject per sub-mesh. The record holds the layer
    /// name, four texture ids, a mesh id hash, integer material values, an RGBA emission colour,
    /// two flat-reflection flags, a collider flag for versions above 1, and then the sub-meshes.
    /// startPosition only resets binPosition; the reader carries on from where it is.
    /// </summary>
    void BuildSingleObjectFromBytes(int startPosition)
    {


        binPosition = startPosition;

        MaterialsManager.MaterialData MaterialData = new MaterialsManager.MaterialData();

        // Name length at one byte per ASCII character; ReadCount rejects a length longer than the
        // bytes left.
        int lenLayer = ReadCount(1); // dlugosc tablicy char
        binPosition += 4;

        byte[] arrLayer = binaryStream.ReadBytes(lenLayer);
        string layer = System.Text.Encoding.ASCII.GetString(arrLayer);
        MaterialData.layerName = layer;

        // Texture ids refer to keys in importedTextures, which BuildTextures fills later.
        // AssignMaterialsToObjects checks ContainsKey, so an id with no matching image leaves that
        // map off.
        MaterialData.matTextureAlbedoID = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.matTextureNormalID = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.matTextureLMapFrontID = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.matTextureMaskID = binaryStream.ReadInt32();
        binPosition += 4;

        // objectIDHashes[0] is the object's own hash; the loop below appends one more for each
        // extra sub-mesh.
        if (MaterialData.objectIDHashes == null)
        {
            MaterialData.objectIDHashes = new List<uint>();
        }

        MaterialData.objectIDHashes.Add(binaryStream.ReadUInt32()); // mesh ID Hash
        binPosition += 4;

        MaterialData.isTiledSurface = binaryStream.ReadInt32();
        binPosition += 4;
        // Glossy, reflection and normal amounts are later divided by 255 for the shader. Ambient
        // and reflection are also passed on as read.
        MaterialData.matAmbientAmount = binaryStream.ReadInt32(); // do ambientColor
        binPosition += 4;
        MaterialData.matAlphaAmount = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.matSmoothnessAmount = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.matReflectionAmount = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.matGlossyAmount = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.matNormalAmount = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.texLMapWidth = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.texLMapHeight = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.matEmissionAmount = binaryStream.ReadInt32();
        binPosition += 4;

        Color32 emissionColor = new Color32();
        emissionColor.r = binaryStream.ReadByte();
        binPosition += 1;
        emissionColor.g = binaryStream.ReadByte();
        binPosition += 1;
        emissionColor.b = binaryStream.ReadByte();
        binPosition += 1;
        emissionColor.a = binaryStream.ReadByte();
        binPosition += 1;

        MaterialData.matEmissionColor = emissionColor;

        MaterialData.flatReflectionHorizontal = binaryStream.ReadInt32();
        binPosition += 4;
        MaterialData.flatReflectionVertical = binaryStream.ReadInt32();
        binPosition += 4;
        
        // The collider flag exists only from format 2 on; for older files collider stays as
        // MaterialData initialises it. AssignMaterialsToObjects moves objects whose collider is 0
        // to layer 8.
        if(fileFormatVersion > 1)
        {
            MaterialData.collider = binaryStream.ReadInt32();
            binPosition += 4;
        }

        // The sub-mesh count is read without ReadCount; each sub-mesh's own counts are checked.
        int subMeshCount = binaryStream.ReadInt32(); // ile submeshy
        binPosition += 4;

        for (int i = 0; i < subMeshCount; i++)
        {

            Mesh newMesh = new Mesh();
            // 32-bit indices allow sub-meshes with more than 65,535 vertices.
            newMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

            // 48 bytes per vertex: 12 for position, 12 for normal, 8 for UV, 4 for the second UV
            // and 12 for colour. ReadCount fails before any allocation if the rest of the file is
            // shorter; for example, 1,000 vertices need 48,000 bytes left.
            vertsCount = ReadCount((3 + 3 + 2 + 1 + 3) * 4); // pozycja, normalna, uv, uv2, kolor
            binPosition += 4;

            // Every branch sends the same FileFormat event, once per sub-mesh.
            switch(fileFormatVersion)
            { 
                case 1:
                    Analytics.CustomEvent("FileFormat", new Dictionary<string, object>
                    {
                        { "version", fileFormatVersion }
                    });
                    break;
                case 2:
                    Analytics.CustomEvent("FileFormat", new Dictionary<string, object>
                    {
                        { "version", fileFormatVersion }
                    });
                    break;
                case 3:
                    Analytics.CustomEvent("FileFormat", new Dictionary<string, object>
                    {
                        { "version", fileFormatVersion }
                    });
                    break;
                case 4:
                    Analytics.CustomEvent("FileFormat", new Dictionary<string, object>
                    {
                        { "version", fileFormatVersion }
                    });
                    break;
                default:
                    Analytics.CustomEvent("FileFormat", new Dictionary<string, object>
                    {
                        { "version", fileFormatVersion }
                    });
                    break;
            }

            // Each per-vertex block is read with one ReadBytes call and decoded with BitConverter
            // at fixed strides.
            byte[] bytes = binaryStream.ReadBytes(vertsCount * 3 * 4); // 3 * float32
            int j = 0;
            Vector3[] vertexData = new Vector3[vertsCount];

            for (int k = 0; k < bytes.Length; k += 3 * 4)
            {
                vertexData[j].x = System.BitConverter.ToSingle(bytes, k);
                vertexData[j].y = System.BitConverter.ToSingle(bytes, k + 4);
                vertexData[j].z = System.BitConverter.ToSingle(bytes, k + 8);
                ++j;
            }
            binPosition += 12 * vertsCount;

            int l = 0;
            Vector3[] normalData = new Vector3[vertsCount];
            bytes = binaryStream.ReadBytes(vertsCount * 3 * 4);
            for (int k = 0; k < bytes.Length; k += 3 * 4)
            {
                normalData[l].x = System.BitConverter.ToSingle(bytes, k);
                normalData[l].y = System.BitConverter.ToSingle(bytes, k + 4);
                normalData[l].z = System.BitConverter.ToSingle(bytes, k + 8);

                // Normals are negated as they are read; (0, 1, 0) in the file becomes (0, −1, 0).
                normalData[l] = -normalData[l];
                ++l;
            }
            binPosition += 12 * vertsCount;


            int h = 0;
            Vector2[] uvData = new Vector2[vertsCount];
            bytes = binaryStream.ReadBytes(vertsCount * 2 * 4);
            for (int k = 0; k < bytes.Length; k += 2 * 4)
            {
                uvData[h].x = System.BitConverter.ToSingle(bytes, k);
                uvData[h].y = System.BitConverter.ToSingle(bytes, k + 4);
                ++h;
            }
            binPosition += 8 * vertsCount;


            int o = 0;
            Vector2[] secondUvData = new Vector2[vertsCount];
            bytes = binaryStream.ReadBytes(vertsCount * 2 * 2); // dwie pary int16
            for (int k = 0; k < bytes.Length; k += 2 * 2)
            {
                // Second UVs are signed 16-bit values scaled by 1/32767, so 32767 maps to 1.0,
                // 16384 to about 0.5 and −32767 to −1.0.
                secondUvData[o].x = System.BitConverter.ToInt16(bytes, k) / 32767f;
                secondUvData[o].y = System.BitConverter.ToInt16(bytes, k + 2) / 32767f;
                ++o;
            }
            binPosition += 4 * vertsCount;

            int p = 0;
            // Colours carry only red, green and blue; alpha stays at the array default of 0.
            Color[] vertexColors = new Color[vertsCount];
            bytes = binaryStream.ReadBytes(vertsCount * 3 * 4);
            for (int k = 0; k < bytes.Length; k += 3 * 4)
            {
                vertexColors[p].r = System.BitConverter.ToSingle(bytes, k);
                vertexColors[p].g = System.BitConverter.ToSingle(bytes, k + 4);
                vertexColors[p].b = System.BitConverter.ToSingle(bytes, k + 8);
                ++p;
            }
            binPosition += 12 * vertsCount;

            // The triangle count is checked at 12 bytes per triangle, and the int32 indices are
            // copied straight into triangleData; for example, 500 triangles use 6,000 bytes and
            // give 1,500 indices.
            triCount = ReadCount(3 * 4);
            binPosition += 4;
            bytes = binaryStream.ReadBytes(triCount * 3 * 4);
            int[] triangleData = new int[triCount * 3];
            Buffer.BlockCopy(bytes, 0, triangleData, 0, bytes.Length);
            binPosition += 12 * triCount;
            sceneTrisCount += triCount;

            // Vertices go in first because Unity checks the other arrays' lengths against the
            // vertex count. Triangles go in last because their indices are checked against the
            // vertices.
            newMesh.vertices = vertexData;
            newMesh.normals = normalData;
            newMesh.uv = uvData;
            newMesh.uv2 = secondUvData;
            newMesh.colors = vertexColors;
            newMesh.triangles = triangleData;

            afterBuildingPosition = binPosition;

            GameObject newgameObjectContaining = new GameObject();
            newgameObjectContaining.transform.parent = SceneContainer.instance.root.transform;
            // Sub-mesh 0 is named by the object's hash. Sub-mesh i above 0 is named hash + i +
            // objectsCount, and that value is also appended to objectIDHashes; for example, hash
            // 1000 with 50 objects and i = 2 gives 1052.
            if (i > 0)
            {
                // Object names must stay plain unsigned numbers, because AssignMaterialsToObjects
                // parses them back with uint.Parse.
                newgameObjectContaining.name = (MaterialData.objectIDHashes[0] + (uint)i + (uint)objectsCount).ToString();
                    MaterialData.objectIDHashes.Add(MaterialData.objectIDHashes[0] + (uint)i + (uint)objectsCount);
            }
            else
            {
                newgameObjectContaining.name = (MaterialData.objectIDHashes[0]).ToString();
            }

            newgameObjectContaining.AddComponent<MeshFilter>();
            newMesh.name = newgameObjectContaining.name;

            // Both branches set the outline material, which stays until AssignMaterialsToObjects
            // replaces it. The colour-picker branch also adds ChangableMaterial, carrying the
            // layer name.
            if (colorPickerActive)
            {
                newgameObjectContaining.GetComponent<MeshFilter>().sharedMesh = newMesh;

                MeshRenderer newMeshRenderer = newgameObjectContaining.AddComponent<MeshRenderer>();

                newMeshRenderer.sharedMaterial = outline;

                // hook changableMat script
                newgameObjectContaining.AddComponent<ChangableMaterial>();
                newgameObjectContaining.GetComponent<ChangableMaterial>().layerName = MaterialData.layerName;
            }
            else
            {
                newgameObjectContaining.GetComponent<MeshFilter>().sharedMesh = newMesh;
                MeshRenderer newMeshRenderer = newgameObjectContaining.AddComponent<MeshRenderer>();
                newMeshRenderer.sharedMaterial = outline;
            }


            // AddMaterial runs once per sub-mesh with the same MaterialData, after that sub-mesh's
            // hash has been added. ReadColorSets and AssignMaterialsToObjects later read
            // materialsDataContainer.
            SceneContainer.instance.RegisterObject(newgameObjectContaining);
            MaterialsManager.instance.AddMaterial(MaterialData, true);
        }
    }

    /// <summary>
    /// Reads one 49-byte light record: position and rotation as floats with y and z swapped, a
    /// one-byte type, RGB colour floats, then intensity, angle and range. Reading the whole record
    /// keeps the reader aligned for the texture count that follows.
    /// </summary>
    void BuildLight(int startPosition)
    {
        binPosition = startPosition;

        Vector3 pos;
        pos.x = binaryStream.ReadSingle();
        binPosition += 4;
        pos.z = binaryStream.ReadSingle();
        binPosition += 4;
        pos.y = binaryStream.ReadSingle();
        binPosition += 4;

        Vector3 rot;
        rot.x = binaryStream.ReadSingle();
        binPosition += 4;
        rot.z = binaryStream.ReadSingle();
        binPosition += 4;
        rot.y = binaryStream.ReadSingle();
        binPosition += 4;

        int type = binaryStream.ReadByte();
        binPosition += 1;

        Color color;
        color.r = binaryStream.ReadSingle();
        binPosition += 4;
        color.g = binaryStream.ReadSingle();
        binPosition += 4;
        color.b = binaryStream.ReadSingle();
        binPosition += 4;

        float intensity = binaryStream.ReadSingle();
        binPosition += 4;
        float angle = binaryStream.ReadSingle();
        binPosition += 4;
        float range = binaryStream.ReadSingle();
        binPosition += 4;

    }

    /// <summary>
    /// Creates a GameObject at the given pose with a spot light, the given colour, intensity, angle
    /// and range, soft shadows and a 0.001 shadow bias.
    /// </summary>
    void BuildLightInScene(Vector3 pos, Quaternion rot, int type, Color color, float intens, float angle, float range)
    {
        GameObject lightGO = new GameObject();
        lightGO.transform.position = pos;
        lightGO.transform.rotation = rot;

        Light newLight = lightGO.AddComponent<Light>();
        newLight.type = LightType.Spot;
        newLight.color = color;
        newLight.intensity = intens;
        newLight.spotAngle = angle;
        newLight.range = range;
        newLight.shadows = LightShadows.Soft;
        newLight.shadowBias = 0.001f;

    }


    /// <summary>
    /// Reads one image record: an int32 id, width, height, a checked byte length and that many
    /// encoded image bytes. The texture starts at the given size clamped to
    /// 1..SystemInfo.maxTextureSize (width 0 becomes 1), and LoadImage then resizes it to the
    /// decoded image. The result is stored under its id in importedTextures.
    /// </summary>
    void BuildTextures()
    {
        int imageID = binaryStream.ReadInt32();
        binPosition += 4;

        int Width = binaryStream.ReadInt32();
        binPosition += 4;
        int Height = binaryStream.ReadInt32();
        binPosition += 4;

        int numBytes = ReadCount(1);
        binPosition += 4;

        byte[] imageBytes = binaryStream.ReadBytes(numBytes);
        binPosition += numBytes;

        int textureWidth = Mathf.Clamp(Width, 1, SystemInfo.maxTextureSize);
        int textureHeight = Mathf.Clamp(Height, 1, SystemInfo.maxTextureSize);
        Texture2D newTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGB24, true, false);
        // Passing false keeps the pixel data readable on the CPU, which GetPixels in
        // AssignMaterialsToObjects and RewriteAlphaPixels relies on.
        ImageConversion.LoadImage(newTexture, imageBytes, false);
        newTexture.Apply();

        SceneContainer.instance.importedTextures.Add(imageID, newTexture);
        sceneTexturesCount++;
    }

    /// <summary>
    /// Reads colSetCount blocks of objectsCount int32 ids, so the section takes colSetCount ×
    /// objectsCount × 4 bytes; for example, 2 sets over 10 objects use 80 bytes. It indexes
    /// materialsDataContainer by object index, so it relies on entry j holding object j's data.
    /// Only hashes already present as keys in colorSets gain ids.
    /// </summary>
    void ReadColorSets()
    {
        int colSetCount = binaryStream.ReadInt32();
        binPosition += 4;
        Debug.Log("colorSetsCount: " + colSetCount);
        SceneContainer.instance.colorSetCount = colSetCount;

        if (colSetCount > 0)
        {
            for (int i = 0; i < colSetCount; i++)
            {
                for (int j = 0; j < objectsCount; j++)
                {
                    int colID = binaryStream.ReadInt32();
                    binPosition += 4;
                    // Exactly one int32 is read per object for every colour set, even when the
                    // object has no colour-set entry. This keeps the stream aligned. The id goes
                    // to each of the object's sub-meshes.
                    foreach (uint key in MaterialsManager.instance.materialsDataContainer[j].objectIDHashes)
                    {
                        if (MaterialsManager.instance.colorSets.ContainsKey(key))
                        {
                            MaterialsManager.instance.colorSets[key].Add(colID);
                        }
                    }
                }

            }
        }

    }

    /// <summary>
    /// Second stage of a load, run after the file has been fully read. For each material entry it
    /// records the first hash under its layer name. Then, for every sub-mesh hash, it finds the
    /// GameObject of that name, picks a reflection type from its bounds and material values, and
    /// creates a material from the matching shader with its textures, colour, transparency and
    /// amounts. After all entries it runs and waits for the cubemap bakery, bakes the navmesh and
    /// switches to VR or walking view.
    /// </summary>
    IEnumerator AssignMaterialsToObjects()
    {
        // Declared outside the loop, but every sub-mesh sets it again before the switch reads it.
        ReflectionType reflectionType = ReflectionType.None;
        int currMaterial = 0;

        foreach (MaterialsManager.MaterialData element in MaterialsManager.instance.materialsDataContainer)
        {



            // Layers maps each layer name to the first hash of each object on it; sub-mesh hashes
            // are not added.
            if (Layers.layers.ContainsKey(element.layerName))
            {
                Layers.layers[element.layerName].Add(element.objectIDHashes[0]);
            }
            else
            {
                Layers.layers.Add(element.layerName, new List<uint> { element.objectIDHashes[0] });
            }

            for (int i = 0; i < element.objectIDHashes.Count; i++)
            {
                // The lookup is by name across the whole scene, so it relies on the numeric names
                // from BuildSingleObjectFromBytes being unique. If no object has that name,
                // reading .transform throws.
                Transform t = GameObject.Find((element.objectIDHashes[i]).ToString()).transform;

                Material newMaterial;
                // uint.Parse needs the object name to be a plain unsigned number.
                if (element.objectIDHashes.Contains(uint.Parse(t.name)))
                {
                    MeshRenderer meshRend = t.gameObject.GetComponent<MeshRenderer>();

                    // Horizontal means a bounds height of exactly zero, worked out from the bounds
                    // alone. Vertical needs the file flag and some height.
                    bool _flatReflectionCheckHorizontal = meshRend.bounds.size.y == 0;
                    bool _flatReflectionCheckVertical = element.flatReflectionVertical == 1 && meshRend.bounds.size.y > 0;
                    bool _reflectionCheckReflection = element.matReflectionAmount > 0;
                    bool isMirror = false;

                    // A mirror needs a vertical flagged surface, reflection above 250 and a bounds
                    // diagonal above cubemapRadarRadius. Otherwise a horizontal surface with a
                    // diagonal above keyReflectionTreshold and any reflection gets a flat
                    // reflection, other reflective surfaces get a cubemap, and the rest get none.
                    // Example: a floor with bounds (10, 0, 8) has a diagonal of about 12.8, so
                    // with reflection 40 and a threshold of 5 it gets FlatReflection.
                    if (_flatReflectionCheckVertical && element.matReflectionAmount > 250)
                    {
                        Vector3 size = meshRend.bounds.size;
                        if (size.magnitude > cubemapRadarRadius)
                        {
                            reflectionType = ReflectionType.Mirror;
                            isMirror = true;
                        }
                    }

                    if (!isMirror)
                    {
                        if (_flatReflectionCheckHorizontal && meshRend.bounds.size.magnitude > keyReflectionTreshold && _reflectionCheckReflection)
                        {
                            reflectionType = ReflectionType.FlatReflection;
                        }
                        else if (_reflectionCheckReflection)
                        {
                            reflectionType = ReflectionType.CubemapReflection;
                        }
                        else
                        {
                            reflectionType = ReflectionType.None;
                        }
                    }
                    // Collider value 0 puts the object on layer 8; the mirror case below moves it
                    // to layer 4 instead.
                    if (element.collider == 0)
                        t.gameObject.layer = 8;

                    switch (reflectionType)
                    {
                        case ReflectionType.None:
                            // Alpha 255 picks the standard shader and any lower value the
                            // transparent one, the same threshold used for the opaque/transparent
                            // setup further down.
                            if (element.matAlphaAmount > 254)
                            {
                                newMaterial = new Material(usedStandardShader);
                            }
                            else
                            {
                                newMaterial = new Material(usedTransparentShader);
                            }
                            break;

                        case ReflectionType.Mirror:
                            t.tag = "Mirror";
                            newMaterial = new Material(usedFlatReflectionShader);
                            t.gameObject.AddComponent<MirrorReflection>();
                            t.gameObject.layer = 4;

                            break;

                        case ReflectionType.FlatReflection: // dla materialów bez mapy CUBE
                            t.tag = "FlatReflection";
                            newMaterial = new Material(usedFlatReflectionShader);

                            // Flat reflections get MirrorReflection only when no XR device with a
                            // model is present; mirrors always get it.
                            if(!(XRDevice.isPresent && XRDevice.model != null))
                            {
                                t.gameObject.AddComponent<MirrorReflection>();
                            }
                            break;

                        case ReflectionType.CubemapReflection:
                            t.tag = "CubeReflection";

                            
                            if (element.matAlphaAmount > 254) 
                            {
                                newMaterial = new Material(usedStandardShader);
                            }
                            else
                            {
                                newMaterial = new Material(usedTransparentShader);
                            }

                            Vector3 objPos = meshRend.bounds.center;

                            // The generator is created before the search and has no collider yet,
                            // so OverlapSphere cannot return it.
                            GameObject cubemapGenerator = new GameObject("CubemapGenerator");
                            cubemapGenerator.transform.position = objPos;
                            cubemapGenerator.transform.parent = SceneContainer.instance.reflectionRoot.transform;

                            Collider[] overlapResults = Physics.OverlapSphere(objPos, cubemapRadarRadius); // RADIUS

                            List<GameObject> nearCubemaps = new List<GameObject>();
                            Transform closestCubemap = null;

                            if (overlapResults.Length > 0)
                            {
                                foreach (var c in overlapResults)
                                {
                                    // Only colliders whose exact type is SphereCollider count,
                                    // which is what new generators are given below.
                                    if (c.GetType() == typeof(SphereCollider))
                                    {
                                        nearCubemaps.Add(c.gameObject);
                                    }
                                }
                            }

                            if (nearCubemaps.Count > 0)
                            {
                                float distanceClosest = Mathf.Infinity;
                                foreach (var c in nearCubemaps)
                                {
                                    if (Vector3.Distance(objPos, c.transform.position) < distanceClosest)
                                    {
                                        closestCubemap = c.transform;
                                        distanceClosest = Vector3.Distance(objPos, c.transform.position);
                                    }
                                }
                            }

                            // If the nearest sphere has a ReflectionTextureTransport, it takes
                            // this object into its meshObjects and the new generator is destroyed.
                            // Otherwise the generator becomes a source with a trigger sphere of
                            // cubemapRadarRadius, so objects handled later within that radius can
                            // join it.
                            if (closestCubemap != null && closestCubemap.gameObject.GetComponent<ReflectionTextureTransport>() != null && t.gameObject.tag == "CubeReflection")
                            {
                                var comp = closestCubemap.GetComponent<ReflectionTextureTransport>();
                                comp.meshObjects.Add(t.gameObject);

                                // niepotrzebny obiekt reflection generator
                                cubemapGenerator.name = "__NIEUZYTY";
                                Destroy(cubemapGenerator);

                            }
                            else
                            {
                                SphereCollider sphere = cubemapGenerator.AddComponent<SphereCollider>();
                                sphere.isTrigger = true;
                                sphere.radius = cubemapRadarRadius;

                                cubemapGenerator.name = "CUBEMAP_" + t.gameObject.name;
                                cubemapGenerator.transform.position = objPos;
                                cubemapGenerator.transform.rotation = Quaternion.identity;

                                ReflectionTextureTransport rt = cubemapGenerator.AddComponent<ReflectionTextureTransport>();
                                rt.sourceObject = t.gameObject;
                                rt.meshObjects.Add(t.gameObject);
                            }

                            break;

                        default:
                            newMaterial = new Material(usedStandardShader);
                            break;

                    }

                    newMaterial.EnableKeyword("_VERTEXCOLOR");
                    if (SceneContainer.instance.importedTextures.ContainsKey(element.matTextureAlbedoID))
                    {
                        newMaterial.SetTexture("_MainTex", SceneContainer.instance.importedTextures[element.matTextureAlbedoID]);
                        newMaterial.GetTexture("_MainTex").name = (element.matTextureAlbedoID).ToString();
                    }

                    if (SceneContainer.instance.importedTextures.ContainsKey(element.matTextureNormalID))
                    {
                        newMaterial.EnableKeyword("_NORMALMAP");
                        newMaterial.SetTexture("_Normal", SceneContainer.instance.importedTextures[element.matTextureNormalID]);
                    }

                    if (SceneContainer.instance.importedTextures.ContainsKey(element.matTextureLMapFrontID))
                    {
                        newMaterial.EnableKeyword("_EMISSION");

                        Texture2D newTexture = SceneContainer.instance.importedTextures[element.matTextureLMapFrontID];

                        Texture2D brightTexture = new Texture2D(newTexture.width, newTexture.height, TextureFormat.RGBA32, true);
                        Color[] pix = newTexture.GetPixels();
                        Destroy(brightTexture);

                        // The lightmap texture itself becomes the emission map, named by its id.
                        newMaterial.SetTexture("_EmissionMap", newTexture);
                        newMaterial.GetTexture("_EmissionMap").name = element.matTextureLMapFrontID.ToString();
                    }

                    newMaterial.SetFloat("_OcclusionStrength", 0.4f);
                    newMaterial.name = (element.objectIDHashes[0]).ToString();

                    // Without an albedo texture, the emission colour's RGB serves as the base
                    // colour; with one, a fixed grey of 160 tints it. Both take their alpha from
                    // matAlphaAmount cast to a byte.
                    if (newMaterial.GetTexture("_MainTex") == null)
                    {
                        newMaterial.SetColor("_Color", new Color32(element.matEmissionColor.r, element.matEmissionColor.g, element.matEmissionColor.b, (byte)element.matAlphaAmount));
                    }
                    else
                    {
                        newMaterial.SetColor("_Color", new Color32(160, 160, 160, (byte)element.matAlphaAmount));
                    }

                    if(fileFormatVersion > 2)
                    {
                        newMaterial.SetFloat("_GIContrast", GIContrast);
                        newMaterial.SetFloat("_GIMultipler", GIMultipler);
                        newMaterial.SetFloat("_globalAmbient", globalAmbient);
                    }

                    // Amounts are divided by 255; for example, glossy 128 gives about 0.50.
                    newMaterial.SetFloat("_Glossiness", element.matGlossyAmount / 255f);
                    newMaterial.SetFloat("_Metallic", element.matReflectionAmount / 255f);

                    // Blend, depth write, keywords and queue are set by hand to match the Standard
                    // shader's transparent mode 3 (premultiplied alpha, queue 3000) and opaque
                    // mode 0 (queue −1, meaning the shader's own).
                    if (element.matAlphaAmount < 255) // transparent
                    {
                        newMaterial.SetFloat("_Mode", 3);
                        newMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                        newMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                        newMaterial.SetInt("_ZWrite", 0);
                        newMaterial.DisableKeyword("_ALPHATEST_ON");
                        newMaterial.DisableKeyword("_ALPHABLEND_ON");
                        newMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                        newMaterial.renderQueue = 3000;
                    }
                    else // opaque
                    {
                        newMaterial.SetFloat("_Mode", 0);
                        newMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                        newMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                        newMaterial.SetInt("_ZWrite", 1);
                        newMaterial.DisableKeyword("_ALPHATEST_ON");
                        newMaterial.DisableKeyword("_ALPHABLEND_ON");
                        newMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                        newMaterial.renderQueue = -1;
                    }


                    newMaterial.SetFloat("_BumpScale", element.matNormalAmount / 255f);

                    // _AmbientAmount is set only for positive values, so 0 leaves the shader
                    // default. _ReflectionAmount is passed unscaled, unlike _Metallic.
                    if (element.matAmbientAmount > 0)
                    {
                        newMaterial.SetFloat("_AmbientAmount", element.matAmbientAmount);
                    }
                    newMaterial.SetFloat("_ReflectionAmount", element.matReflectionAmount);

                    meshRend.sharedMaterial = newMaterial;

                }

                // currMaterial counts entries, not sub-meshes, so an entry whose index is a
                // multiple of 20 yields once per sub-mesh. For example, entry 40 of 100 shows 60 +
                // 0.4 × 20 = "68.00%".
                if (currMaterial % 20 == 0)
                {
                    textProgress.text = (60 + (float)currMaterial / MaterialsManager.instance.materialsDataContainer.Count * 20).ToString("0.00") + "%";
                    progressBar.fillAmount = 0.6f + ((float)currMaterial / MaterialsManager.instance.materialsDataContainer.Count * 0.2f);
                    yield return null;
                }
            }
            ++currMaterial;
        }
        textProgress.text = "80.00%";
        progressBar.fillAmount = 0.8f;
        yield return null;

        // The flag is set before StartBakery, then the load waits one frame at a time until the
        // bakery clears it.
        SceneContainer.instance.cubemapBakery.bakeryWorking = true;
        SceneContainer.instance.cubemapBakery.StartBakery();

        while(SceneContainer.instance.cubemapBakery.bakeryWorking == true)
        {
            yield return null;
        }

        // A NavMeshSurface is added to the finished root, and old navigation data is cleared
        // before the new bake and the drawn navmesh object.
        SceneContainer.instance.root.AddComponent<NavMeshSurface>();

        NavigationBaker nb = GetComponent<NavigationBaker>();
        nb.ClearNavigationData();
        nb.BakeNavigation();

        GetComponent<NavmeshDrawer>().GenerateNavMeshGameObject(false);

        textProgress.text = "100.00%";
        progressBar.fillAmount = 1f;
        StopwatchStop();
        loaderUI.FadeOut();

        // After loading, VR or desktop is chosen again from device state; desktop mode reapplies
        // the start pose after switching to walking.
        if (XRDevice.isPresent && XRSettings.isDeviceActive)
        {
            Debug.Log("--------- UnityEngine.XR.XRDevice.isPresent");
            XRSettings.enabled = true;
            ViewManager.instance.SwitchToVR();
            WalkButton.SetActive(false);
            FlyButton.SetActive(false);
        }
        else
        {
            Debug.Log("--------- UnityEngine.XR. SPACER");
            XRSettings.enabled = false;
            ViewManager.instance.SwitchToWalk();

            SetInitPositionAndRotation();
        }

    }
    /// <summary>
    /// Tests whether every vertex lies within deviation of the plane through the first three
    /// vertices, using Plane.GetDistanceToPoint. Meshes with three or fewer vertices return false.
    /// </summary>
    static bool IsMeshAFlatPlane(Vector3[] vertices, float deviation)
    {
        if (vertices.Length <= 3)
            return false;


        Vector3[] arr = new Vector3[3];
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = vertices[i];
        }

        Plane p = new Plane(arr[0], arr[1], arr[2]);


        for (int i = 0; i < vertices.Length; i++)
        {
            if (p.GetDistanceToPoint(vertices[i]) > deviation)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Copies tex's pixels with every alpha replaced by the emission colour's alpha divided by 255
    /// (128 gives about 0.50), and writes them into the imported texture under the element's albedo
    /// id. A null tex throws before any pixel is read.
    /// </summary>
    void RewriteAlphaPixels(Texture2D tex, MaterialsManager.MaterialData element)
    {
        if (tex == null)
            throw new System.NullReferenceException("Brak referencji dla " + tex);

        Color[] pixels = tex.GetPixels();

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new Color(pixels[i].r, pixels[i].g, pixels[i].b, (element.matEmissionColor.a / 255f));
        }
        SceneContainer.instance.importedTextures[element.matTextureAlbedoID].SetPixels(pixels);
    }

    /// <summary>
    /// Reads an int32 count and checks it against the bytes left in the stream, with bytesPerItem
    /// as the minimum size of one item. Negative counts, and counts whose data cannot fit, throw
    /// InvalidDataException; for example, count 100 at 12 bytes each needs 1,200 bytes remaining.
    /// The product is computed as a long, so large counts cannot overflow the check.
    /// </summary>
    private int ReadCount(int bytesPerItem)
    {
        int count = binaryStream.ReadInt32();
        long remaining = binaryStream.BaseStream.Length - binaryStream.BaseStream.Position;
        if (count < 0 || (long)count * bytesPerItem > remaining)
            throw new InvalidDataException("Nieprawidłowa liczba elementów w pliku: " + count);
        return count;
    }

    /// <summary>
    /// Three floats at the end of format 3 and later files, kept for AssignMaterialsToObjects to
    /// pass to each material.
    /// </summary>
    void ReadPostprocessParameters()
    {
        GIContrast = binaryStream.ReadSingle();
        GIMultipler = binaryStream.ReadSingle();
        globalAmbient = binaryStream.ReadSingle();

        Debug.Log(string.Format("kontrast: {0}, mnożnik: {1}, ambient: {2} ", GIContrast, GIMultipler, globalAmbient));
    }

}
