// Stand-in for the Unity engine, written for this project from its callers; not Unity's code.
// Legacy animation: clips keep their curves; playing samples nothing onto transforms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Loop = 2 }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        List<Keyframe> keyList = new List<Keyframe>();
        public Keyframe[] keys => keyList.ToArray();
        public int length => keyList.Count;

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        // Keys stay sorted by time; a second key at the same time is refused.
        public int AddKey(Keyframe key)
        {
            if (keyList.Any(k => k.time == key.time))
                return -1;
            int index = keyList.Count(k => k.time < key.time);
            keyList.Insert(index, key);
            return index;
        }

        internal void Negate(int index)
        {
            keyList[index] = new Keyframe(keyList[index].time, -keyList[index].value);
        }
    }

    public class AnimationClip : Object
    {
        public bool legacy;
        public WrapMode wrapMode;
        public float frameRate = 60;
        // Stand-in only: the curves by property name.
        public Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();

        public float length => curves.Values.Where(c => c.length > 0).Select(c => c.keys[c.length - 1].time).DefaultIfEmpty(0).Max();

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves[propertyName] = curve;
        }

        // Flips each rotation key whose quaternion points away from the key before it.
        public void EnsureQuaternionContinuity()
        {
            AnimationCurve[] q = "xyzw".Select(c => curves.GetValueOrDefault("localRotation." + c)).ToArray();
            if (q.Contains(null))
                return;
            for (int i = 1; i < q[0].length; i++)
            {
                if (q.Sum(c => c.keys[i].value * c.keys[i - 1].value) < 0)
                {
                    foreach (AnimationCurve c in q)
                        c.Negate(i);
                }
            }
        }
    }

    public class Animation : Behaviour
    {
        Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        string playing;

        public void AddClip(AnimationClip clip, string newName) => clips[newName] = clip;
        public bool IsPlaying(string name) => playing == name;

        public bool Play(string animation)
        {
            if (!clips.ContainsKey(animation))
                return false;
            playing = animation;
            return true;
        }
    }
}
