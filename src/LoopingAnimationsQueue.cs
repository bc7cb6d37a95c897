using UnityEngine;

public class LoopingAnimationsQueue : MonoBehaviour
{
    int current = -1;
    float nextTime;

    // Plays the camera paths one after another, each for its clip's length, and starts over.
    void Update()
    {
        AnimationClip[] clips = SceneContainer.instance.camAnimClips;
        if (Time.time < nextTime)
        {
            return;
        }
        for (int i = 0; i < clips.Length; i++)
        {
            current = (current + 1) % clips.Length;
            if (clips[current] != null)
            {
                GetComponent<Animation>().Play("pathAnimation_" + current);
                nextTime = Time.time + clips[current].length;
                return;
            }
        }
    }
}
