/*
 * Keeps a stack of live blocking layers. Each instance pushes itself in Awake, Show instantiates a
 * layer prefab from Resources, and Remove pops the newest layer and destroys it, either at once or
 * after a delay; Remove does nothing when the stack is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockLayer : MonoBehaviour {
    void Awake()
    {
        blocks.Add(this);
    }

    // A layer destroyed some other way (a scene change) leaves the stack too.
    void OnDestroy()
    {
        blocks.Remove(this);
    }

    static List<BlockLayer> blocks = new List<BlockLayer>();
    public static void Show(string name = "BlockLayer2")
    {
        Instantiate(Resources.Load<BlockLayer>(name));
    }

    public static void Remove(float delay = 0)
    {
        if (blocks.Count > 0)
        {
            var bl = blocks[blocks.Count - 1];
            blocks.RemoveAt(blocks.Count - 1);
            if (delay > 0)
                Destroy(bl.gameObject, delay);
            else
                DestroyImmediate(bl.gameObject);
        }
    }
}
