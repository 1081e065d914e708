/*
 * Plays a clip on a randomly picked pooled AudioSource, scaling the given volume by the saved
 * globalVolume setting.
 */
using UnityEngine;

public class CLIENT_AudioSourcePool:MonoBehaviour{
    public AudioSource[] audioSources;
    public void playSound(AudioClip clip,float volumeMult){
        audioSources[UnityEngine.Random.Range(0,audioSources.Length)].PlayOneShot(clip,volumeMult*CLIENT_ClientSettingsScript.Instance.floatSettings["globalVolume"]);
    }
}
