/*
 * Keeps three float settings (xSens, ySens, globalVolume) in floatSettings, persists them through
 * PlayerPrefs, and mirrors them in UI helper widgets stored under the same keys. Awake registers
 * the keys and reads the stored values. LoadSettings copies the stored values into the widgets,
 * and SaveSettings copies the widget values back and writes them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CLIENT_ClientSettingsScript:MonoBehaviour{
    public Dictionary<string,CLIENT_SettingHelperIndividualScript> floatSettingsUIObjects=new();
    public Dictionary<string,float> floatSettings=new();
    public CLIENT_SettingHelperIndividualScript ss_xSens;
    public CLIENT_SettingHelperIndividualScript ss_ySens;
    public CLIENT_SettingHelperIndividualScript ss_globalVolume;
    public bool cv_hitMarkersEnabled;
    public static CLIENT_ClientSettingsScript Instance;
    void Awake(){
        Instance=this;
        // Keys must be registered here before ReadSettings, which only reads keys already in
        // floatSettings. The zero placeholders are overwritten at once.
        floatSettingsUIObjects.Add("xSens",ss_xSens);
        floatSettingsUIObjects.Add("ySens",ss_ySens);
        floatSettingsUIObjects.Add("globalVolume",ss_globalVolume);
        foreach(KeyValuePair<string,CLIENT_SettingHelperIndividualScript> setting in floatSettingsUIObjects){
            floatSettings.Add(setting.Key,0);
        }
        ReadSettings();
    }
    public void LoadSettings(){
        ReadSettings();
        foreach(KeyValuePair<string,CLIENT_SettingHelperIndividualScript> setting in floatSettingsUIObjects){
            setting.Value.setValue(floatSettings[setting.Key]);
        }
    }
    public void SaveSettings(){
        foreach(KeyValuePair<string,CLIENT_SettingHelperIndividualScript> setting in floatSettingsUIObjects){
            floatSettings[setting.Key]=setting.Value.Value;
        }
        WriteSettings();
    }
    public void WriteSettings(){
        foreach(KeyValuePair<string, float> setting in floatSettings)
        {
            PlayerPrefs.SetFloat(setting.Key,setting.Value);
        }
    }
    public void ReadSettings(){
        // Looping over a copy of the keys lets the loop assign into floatSettings without
        // enumerating the dictionary it changes.
        List<string> floatSettingsKeyList=new List<string>(floatSettings.Keys);
        foreach(string sett in floatSettingsKeyList){
            // A key that was never saved is stored as 1, so a first run starts with 1 for both
            // sensitivities and for volume.
            if(!PlayerPrefs.HasKey(sett)){
                PlayerPrefs.SetFloat(sett,1);
            }
            floatSettings[sett]=PlayerPrefs.GetFloat(sett);
        }
    }
}
