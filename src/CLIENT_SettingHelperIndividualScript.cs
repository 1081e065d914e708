/*
 * Base settings widget that stores Value; subclasses override setValue to sync their controls.
 */
using Unity.Collections;
using UnityEngine;

public class CLIENT_SettingHelperIndividualScript : MonoBehaviour
{
    public string symbol;
    [ReadOnly]public float Value;
    public virtual void setValue(float newValue){Value=newValue;}
}
