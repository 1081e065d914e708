/*
 * Animates a four-part hit marker from two shared values, currentPosition and currentOpacity.
 * TriggerHitMarkerBasic pushes the parts outward and makes them opaque. Fixed-step decay draws
 * them back in and then fades them, and Update places each part on a diagonal from those values.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CLIENT_HitMarkerScript:MonoBehaviour{
    public List<Transform> backwardsHitMarkerTransform=new List<Transform>();
    [SerializeField]List<Image> _backwardsHitMarkerImage=new List<Image>();
    public float currentPosition=2;
    public float maximumPosition=16;
    [ReadOnly]public float currentOpacity=0;
    public static CLIENT_HitMarkerScript Instance;
    
    void Awake()
    {
        Instance=this;
    }
    void Start()
    {
        // Cloning the first marker three times, rotated -90, -180 and -270 degrees, leaves four
        // transforms and four images in matching order.
        _backwardsHitMarkerImage.Add(backwardsHitMarkerTransform[0].gameObject.GetComponent<Image>());
        for(int i=0;i<3;i++){
            backwardsHitMarkerTransform.Add(Instantiate(backwardsHitMarkerTransform[0],transform).transform);
            _backwardsHitMarkerImage.Add(backwardsHitMarkerTransform[i+1].gameObject.GetComponent<Image>());
            backwardsHitMarkerTransform[i+1].transform.eulerAngles=new Vector3(0,0,-90*(i+1));
        }
    }
    void Update()
    {
        for(int i=0;i<4;i++){
            // Sign pairs run (1,1), (1,-1), (-1,-1), (-1,1), one diagonal per part, matching the
            // rotations set in Start.
            Vector2 mult=new Vector2((i<2)?1:-1,((i==1)||(i==2))?-1:1);
            backwardsHitMarkerTransform[i].localPosition=new Vector3(currentPosition*mult.x,currentPosition*mult.y);
            _backwardsHitMarkerImage[i].color=new Color(1,1,1,currentOpacity);
        }
        if(Input.GetKeyDown("p")){TriggerHitMarkerBasic();}
    }
    void FixedUpdate()
    {
        // Each step scales the offset by 0.95 and then subtracts 0.03, so 9 becomes 8.52. Below 4
        // the marker also loses 0.025 opacity per step.
        currentPosition*=0.95f;
        currentPosition=Mathf.Clamp(currentPosition-0.03f,2,maximumPosition);
        if(currentPosition<4){currentOpacity-=0.025f;}
    }
    public void TriggerHitMarkerBasic(){
        // From 2 with a maximum of 16, the offset jumps halfway, to 9.
        currentPosition+=((maximumPosition-currentPosition)/2);
        currentOpacity=1;
    }
}
