/*
 * Destroys its GameObject in the first Update in which every child ParticleSystem reports stopped.
 * If Start found none, this happens on the first frame.
 */
using UnityEngine;

public class ParticleAutoDestroy : MonoBehaviour
{

    private ParticleSystem[] particleSystems;
    // Use this for initialization
    void Start()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        var allStopped = true;
        foreach (var item in particleSystems)
        {
            if (!item.isStopped)
            {
                allStopped = false;
            }
        }


        if (allStopped)
            Destroy(this.gameObject);

    }
}
