/*
 * A static table of names to id lists, which SceneContainer.ResetScene clears.
 */
using System.Collections.Generic;

public static class Layers
{
    public static Dictionary<string, List<uint>> layers = new Dictionary<string, List<uint>>();
}
