/*
 * Marks an object and holds its layerName string, which Describe prints.
 */
using UnityEngine;

public class ChangableMaterial : MonoBehaviour
{
    public string layerName;
}
