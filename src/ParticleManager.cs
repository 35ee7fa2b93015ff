/*
 * Spawns a particle prefab loaded from Resources by path under parent; position is applied as a
 * world position after parenting.
 */
using UnityEngine;

public class ParticleManager : MonoBehaviour
{


    //根据url 在parent下生成粒子系统，且指定位置（local localPosition/world position）
    public static ParticleSystem ParticlePlay(string url, Transform parent, Vector3 position)
    {
        ParticleSystem particleSystem = Instantiate(Resources.Load<ParticleSystem>(url));
        particleSystem.transform.parent = parent;
        particleSystem.transform.position = position;
        return particleSystem;
    }

}
