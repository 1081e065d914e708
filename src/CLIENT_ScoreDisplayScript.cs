/*
 * Holds an id and the text field for one score counter.
 */
using TMPro;
using UnityEngine;

public class CLIENT_ScoreDisplayScript:MonoBehaviour{
    public int id;
    public TextMeshProUGUI counterText;
}
