/*
 * Animates an integer shown in a sibling UI Text toward a target. Set records the target and start
 * value, and each Update moves one of a fixed number of steps, writing the thousands-separated
 * value through the curVal setter.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditTextView : MonoBehaviour {
    protected Text textBox;
    public int steps = 7;
    public int framesPerStep = 1;
    protected int valTo;
    protected int valFrom;
    protected int currentStep;

    protected int _curVal;
    protected int curVal {
        get {
            return _curVal;
        }
        set {
            _curVal = value;
            if(textBox != null) {
                textBox.text = string.Format("{0:n0}", _curVal);
            }
        }
    }

    protected int frameCtr;

    public void Awake() {
        textBox = GetComponent<Text>();
        textBox.text = string.Empty;
        curVal = 0;
    }

    public void Set(int val, bool skipAnim = false) {
        // Setting the same target again leaves a running animation alone.
        if(valTo == val) {
            return;
        }

        valTo = val;

        if(skipAnim) {
            curVal = val;
            return;
        }

        curVal = curVal;
        valFrom = curVal;

        currentStep = 0;
        frameCtr = 0;

    }

    public void Update(){
        if(curVal == valTo){
            return;
        }

        if(frameCtr >= framesPerStep){
            currentStep = Mathf.Min(steps, currentStep + 1);
            // Integer interpolation lands exactly on valTo at the last step: from 0 to 70 with 7
            // steps it shows 10, 20, up to 70. Each step takes framesPerStep+1 frames, since the
            // counter restarts at zero.
            curVal = valFrom + ((valTo - valFrom) * currentStep/steps);
            frameCtr = 0;
        } else {
            frameCtr++;
        }
    }
}
