/*
 * Builds test scene files in memory. The fields describe a scene, Bytes writes them in the
 * reader's fixed order through one BinaryWriter, and Save puts the bytes in a temporary file whose
 * path the tests hand to the program. The version field decides which optional parts are written,
 * so older layouts can be made from the same scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// Writes the .cpv layout that CADDecorImporter.BuildScene reads.
public class Cpv
{
    /// <summary>
    /// Base64 image data, written unchanged for every id in textures.
    /// </summary>
    public const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR42mP4zwAE/wEHAAH/PX2MSQAAAABJRU5ErkJggg==";

    public class Obj
    {
        public uint hash;
        public string layer = "Walls";
        public int albedo = 1, alpha = 255, reflection, flatVertical, collider = 1;
        // Each sub-mesh is a quad: four corners, two triangles.
        public List<float[]> quads = new List<float[]>();
    }

    public int version = 4;
    public float[] start = { 1, 2, 1.7f, 0, 1, 0 };
    public List<float[]> keyframes = new List<float[]>();
    public List<Obj> objects = new List<Obj>();
    public int lights = 1;
    public int[] textures = { 1 };
    public List<int[]> colorSets = new List<int[]>();

    // Corners from (x, y, z): across x by size, then up y when vertical, else along z.
    public static float[] Quad(float x, float y, float z, float size, bool vertical)
    {
        // For example Quad(0, 0, 2, 2, false) gives (0,0,2), (2,0,2), (2,0,4), (0,0,4), which the
        // fixed indices 0,1,2 and 0,2,3 below split into two triangles.
        return vertical
            ? new[] { x, y, z, x + size, y, z, x + size, y + size, z, x, y + size, z }
            : new[] { x, y, z, x + size, y, z, x + size, y, z + size, x, y, z + size };
    }

    public byte[] Bytes()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        // Version 0 writes no marker byte and no version number, so such a file begins straight
        // with the start floats.
        if (version > 0)
        {
            w.Write((byte)'d');
            w.Write(version);
        }
        Floats(w, start);
        w.Write(keyframes.Count);
        keyframes.ForEach(k => Floats(w, k));
        w.Write(objects.Count);
        foreach (Obj o in objects)
        {
            w.Write(o.layer.Length);
            w.Write(o.layer.ToCharArray());
            Ints(w, o.albedo, -1, -1, -1, (int)o.hash, 0, 0, o.alpha, 0, o.reflection, 128, 0, 0, 0, 0);
            w.Write(new byte[] { 10, 20, 30, 255 });
            Ints(w, 0, o.flatVertical);
            // The collider int is written only from version 2 on, and the three closing floats
            // only from version 3.
            if (version > 1)
                w.Write(o.collider);
            w.Write(o.quads.Count);
            foreach (float[] quad in o.quads)
            {
                w.Write(4);
                Floats(w, quad);
                // Every corner gets the same normal, (0, 0, -1), repeated four times.
                Floats(w, Enumerable.Repeat(new float[] { 0, 0, -1 }, 4).SelectMany(n => n).ToArray());
                Floats(w, 0, 0, 1, 0, 1, 1, 0, 1);
                w.Write(new byte[16]);
                Floats(w, new float[12]);
                w.Write(2);
                Ints(w, 0, 1, 2, 0, 2, 3);
            }
        }
        w.Write(lights);
        for (int i = 0; i < lights; i++)
        {
            Floats(w, 0, 0, 3, 0, 0, -1);
            w.Write((byte)0);
            Floats(w, 1, 1, 1, 2, 45, 10);
        }
        w.Write(textures.Length);
        foreach (int id in textures)
        {
            byte[] png = Convert.FromBase64String(Png);
            // Each texture entry is its id, two fixed ints and the byte length, followed by the
            // image bytes.
            Ints(w, id, 2, 1, png.Length);
            w.Write(png);
        }
        w.Write(colorSets.Count);
        // Each set's ints are written with no count of their own.
        colorSets.ForEach(set => Ints(w, set));
        if (version > 2)
            Floats(w, 0.5f, 2, 0.3f);
        return ms.ToArray();
    }

    public string Save() => Save(Bytes());

    public static string Save(byte[] bytes)
    {
        // GetTempFileName creates an empty file, which is overwritten here and not deleted
        // afterwards.
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, bytes);
        return path;
    }

    static void Floats(BinaryWriter w, params float[] values)
    {
        foreach (float v in values)
            w.Write(v);
    }

    static void Ints(BinaryWriter w, params int[] values)
    {
        foreach (int v in values)
            w.Write(v);
    }
}
