/*
 * Base for networked behaviours with hooks for a prediction step, reconciliation and position
 * capture. The only base logic is that Reconcile clears isReconciling and that a destroyed
 * instance removes itself from the shared static list.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Prediction;

public class PredictableNetworkBehaviour : NetworkBehaviour {
    public static List<PredictableNetworkBehaviour> PredictableNetworkBehaviours = new List<PredictableNetworkBehaviour>();

    public bool isReconciling = false;

    public virtual void PredictionStep() {

    }

    public virtual void Reconcile() {
        // Overrides that call base here reset the flag.
        isReconciling = false;
    }

    public virtual void CapturePosition() {
        
    }

    protected virtual void OnEnable() {
        
    }

    protected virtual void OnDisable() {
        
    }

    protected void OnDestroy() {
        PredictableNetworkBehaviours.Remove(this);
    }
}
