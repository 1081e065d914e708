/*
 * Scene singleton holding spawn point lists; GetRandomSpawnPoint picks uniformly among the FFA
 * points.
 */
using System.Collections.Generic;
using UnityEngine;


public class SERVER_MapScript : MonoBehaviour
{
    public static SERVER_MapScript Instance;
    public List<Transform> respawns_FFA;
    public List<Transform> respawns_BLUE;
    public List<Transform> respawns_RED;

    void Awake() {
        Instance = this;
    }

    public Vector3 GetRandomSpawnPoint() {
        // Random.Range with ints excludes the upper bound, so the index is always valid unless the
        // list is empty.
        return respawns_FFA[Random.Range(0, respawns_FFA.Count)].position;
    }
}
