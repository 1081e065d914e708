/*
 * Trigger listener that keeps a list of overlapping colliders whose layer is in layerMask; hasHits
 * reports whether any are inside.
 */
using System.Collections.Generic;
using FishNet.Object;
using Unity.Collections;
using Unity.VisualScripting;
using UnityEngine;

public class SERVER_colliderForwardScript : NetworkBehaviour
{
    public LayerMask layerMask;
    [ReadOnly] public List<Collider> hits = new List<Collider>();

    void OnTriggerEnter(Collider other) {
        // Layer 8 gives bitmask 256, and the collider counts only if the mask has that bit.
        int bitmask = 1 << other.gameObject.layer;
        if ((layerMask.value & bitmask) == bitmask) {
            hits.Add(other);
        }
    }

    void OnTriggerExit(Collider other) {
        int bitmask = 1 << other.gameObject.layer;
        if ((layerMask.value & bitmask) == bitmask) {
            // Removes one matching entry, so a collider added twice needs two exits to clear.
            hits.Remove(other);
        }
    }

    public bool hasHits() {
        return hits.Count > 0;
    }
}
