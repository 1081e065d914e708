/*
 * Component for the game-over canvas; its OnEnable body is empty.
 */
using UnityEngine;

public class CLIENT_gameOverCanvas:MonoBehaviour{
    void OnEnable()
    {
    }
}
