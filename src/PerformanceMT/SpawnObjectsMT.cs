/*
 * Spawns 150 spheres, each carrying DoSomethingHeavy2, under one parent object, with frame capping
 * turned off.
 */
using UnityEngine;

namespace PerformanceMT
{
    public class SpawnObjectsMT : MonoBehaviour
    {
        void Start()
        {
            // A value of -1 with vSync off leaves the frame rate uncapped, so it shows the
            // spheres' per-frame cost.
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 0;

            GameObject empty = new GameObject();
            for (var i = 1; i <= 150; i++)
            {
                GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                go.AddComponent<DoSomethingHeavy2>();
                go.transform.parent = empty.transform;
            }
        }
    }
}
