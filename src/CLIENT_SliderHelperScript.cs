/*
 * Binds a setting Value to a slider and a text field, mapping slider position 0 to 1 onto
 * low..high either linearly or on a log scale. The text field is parsed every frame, so typed
 * values drive both Value and the slider.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CLIENT_SliderHelperScript:CLIENT_SettingHelperIndividualScript{
    public bool isExponential=true;
    public Slider _slider;
    public TMP_InputField _inputField;
    public float low=0.1f;
    public float high=10;
    private float exponentialSliderPower;
    void Awake(){
        // Number of decades the slider spans, 2 for low 0.1 and high 10. It is set once, so later
        // changes to low or high are not picked up.
        exponentialSliderPower=Mathf.Log10(high/low);
    }
    public void onSliderChange(){
        if(isExponential){
            // A slider at 0.5 gives 0.1×10^(0.5×2)=1 on the log scale, while the linear branch
            // gives 0.1+0.5×9.9=5.05.
            Value=low*Mathf.Pow(10,_slider.value*exponentialSliderPower);
        }
        else{
            Value=low+(_slider.value*(high-low));
        }
        _inputField.text=Value.ToString();
    }
    void LateUpdate()
    {
        if(float.TryParse(_inputField.text,out float result)){
            Value=result;
            if(isExponential){
                _slider.value=Mathf.Clamp((Mathf.Log10(Value/low)/exponentialSliderPower),0,1);
            }
            else{
                _slider.value=(Value-low)/(high-low);
            }
        }
        else{_inputField.text=Value.ToString();}
    }
    public override void setValue(float newValue)
    {
        base.setValue(newValue);
        if(isExponential){
            _slider.value=Mathf.Log10(Value/low)/exponentialSliderPower;
        }
        else{
            _slider.value=(Value-low)/(high-low);
        }
    }
}
