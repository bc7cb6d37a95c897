/*
 * Switches views by activating one of the four view objects and deactivating the other three;
 * SwitchToWalk picks the walk rig and SwitchToVR picks the VR player.
 */
using UnityEngine;

public class ViewManager : MonoBehaviour
{
    public static ViewManager instance;

    void Awake()
    {
        instance = this;
    }

    public void SwitchToWalk()
    {
        ShowOnly(SceneContainer.instance.fpsController.gameObject);
    }

    public void SwitchToVR()
    {
        ShowOnly(CADDecorImporter.instance.VRPlayerPrefab);
    }

    void ShowOnly(GameObject view)
    {
        SceneContainer sc = SceneContainer.instance;
        GameObject[] views = { sc.fpsController.gameObject, sc.flyCamera.gameObject, sc.loadingCamera.gameObject, CADDecorImporter.instance.VRPlayerPrefab };
        foreach (GameObject v in views)
        {
            v.SetActive(v == view);
        }
    }
}
