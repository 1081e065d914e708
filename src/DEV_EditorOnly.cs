/*
 * Turns its own GameObject off in Awake, so it stays hidden at runtime.
 */
using UnityEngine;

public class DEV_EditorOnly:MonoBehaviour{
    void Awake()
    {
        gameObject.SetActive(false);
    }
}
