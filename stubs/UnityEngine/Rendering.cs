// Stand-in for the Unity engine, written for this project from its callers; not Unity's code.
// Meshes, materials and textures keep what is set on them; cameras and lights draw nothing,
// since there is no renderer. Images are decoded through StbImageSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }

    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public enum LightType { Spot = 0 }

    public enum LightShadows { Soft = 2 }

    public class Mesh : Object
    {
        public IndexFormat indexFormat;
        public Vector3[] vertices = new Vector3[0], normals;
        public Vector2[] uv, uv2;
        public Color[] colors;
        public int[] triangles = new int[0];

        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0)
                    return new Bounds();
                Vector3 min = vertices.Aggregate(Vector3.Min), max = vertices.Aggregate(Vector3.Max);
                return new Bounds((min + max) / 2, max - min);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;

        /// <summary>
        /// Only the transform's position is added to the mesh bounds here; Unity's world-space
        /// bounds also take rotation and scale into account.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Bounds b = GetComponent<MeshFilter>().sharedMesh.bounds;
                return new Bounds(b.center + transform.position, b.size);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader carrying the given name; Unity's Shader.Find returns null
        /// when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public int renderQueue = -1;
        Dictionary<string, object> properties = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => properties.GetValueOrDefault(name) as Texture;
        public void SetFloat(string name, float value) => properties[name] = value;
        public float GetFloat(string name) => properties.GetValueOrDefault(name) is float f ? f : 0;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => properties[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        internal Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();

        /// <summary>
        /// Does nothing here; in Unity, Apply uploads the pixels set on the texture to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            this.width = height = width;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        // PNG or JPEG; rows are turned so that the first pixel is the bottom left, as in Unity.
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            tex.width = image.Width;
            tex.height = image.Height;
            tex.pixels = new Color[image.Width * image.Height];
            for (int i = 0; i < tex.pixels.Length; i++)
            {
                int k = 4 * ((image.Height - 1 - i / image.Width) * image.Width + i % image.Width);
                tex.pixels[i] = new Color32(image.Data[k], image.Data[k + 1], image.Data[k + 2], image.Data[k + 3]);
            }
            return true;
        }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        public static Camera main => GameObject.all.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>
        /// Draws nothing, unlike Unity, which renders the camera's view.
        /// </summary>
        public void Render()
        {
        }

        /// <summary>
        /// Always reports success and draws nothing; Unity's RenderToCubemap renders the scene into
        /// the cubemap and can report failure.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap) => true;
    }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float intensity, spotAngle, range, shadowBias;
        public LightShadows shadows;
    }
}
