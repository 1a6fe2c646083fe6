/*
 * Instantiates prefabs by Resources path, loading each path through Resources.Load only on first
 * request and keeping it in a static cache that both overloads share.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceLoader
{
    private static Dictionary<string, GameObject> gameObjects = new Dictionary<string, GameObject>();

    public static GameObject Instantiate(string name, GameObject parent = null, bool resetPos = false)
    {
        // Later calls with the same name reuse the cached prefab instead of loading it again.
        if (!gameObjects.ContainsKey(name))
        {
            gameObjects[name] = Resources.Load<GameObject>(name);
        }
        var go = Object.Instantiate(gameObjects[name]) as GameObject;
        if (parent != null)
            go.transform.parent = parent.transform;
        // The position set here is local to the parent assigned above.
        if (resetPos)
            go.transform.localPosition = Vector3.zero;
        return go;
    }

    public static GameObject Instantiate(string name, Vector3 position, Quaternion rotation)
    {
        if (!gameObjects.ContainsKey(name))
        {
            gameObjects[name] = Resources.Load<GameObject>(name);
        }
        return Object.Instantiate(gameObjects[name], position, rotation) as GameObject;
    }
}
