using System;
using System.Threading.Tasks;
using FishNet.Managing;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.Tugboat;
using FishNet.Transporting.UTP;
using TMPro;
using Unity.Collections;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.UI;


public  class networkButtonScript:MonoBehaviour{
    [ReadOnly]public Tugboat t;
    [ReadOnly]public FishyUnityTransport f;
    [ReadOnly]public Multipass m;
    public static networkButtonScript Instance;
    [SerializeField]GameObject optionsHider;
    [ReadOnly]public NetworkManager _networkManager;
    [SerializeField]Button onlineHostButton;
    [SerializeField]Button onlineClientButton;
    [SerializeField]TMP_InputField nameField;
    [SerializeField]TMP_InputField codeField;
    [SerializeField]GameObject codeDisplayParent;
    [SerializeField]TextMeshProUGUI codeDisplay;
    [SerializeField]GameObject codeObfuscator;
    [SerializeField]Button toggleCodeDisplay;
    public bool disableStartButton=false;
    
    void Start()
    {
        if(NETWORK_networkManagerScript.Instance.TryGetComponent(out Tugboat _t)){
            t=_t;
        }
        else{Debug.LogError("No tugboat :(");}
        if(NETWORK_networkManagerScript.Instance.TryGetComponent(out FishyUnityTransport _f)){
            f=_f;
        }
        else{Debug.LogError("No fishy :(");}
        if(NETWORK_networkManagerScript.Instance.TryGetComponent(out Multipass _m)){
            m=_m;
            _m.SetClientTransport(t);
        }
        else{Debug.LogError("No multipass :(");}
        establishConnection();
        
        Instance=this;
        nameField.text="guest-"+UnityEngine.Random.Range(0,999);
        onlineHostButton.onClick.AddListener(()=>{
            _m.SetClientTransport(f);
            CLIENT_ClientManager.Instance.playerName=nameField.text;
            if(!disableStartButton){
                createRelay();
            }
            disableStartButton=true;
            hideNetworkButtons();
        });
        onlineClientButton.onClick.AddListener(()=>{
            _m.SetClientTransport(f);
            CLIENT_ClientManager.Instance.playerName=nameField.text;
            if(!disableStartButton){
                joinServer(codeField.text);
                
            }
            disableStartButton=true;
            hideNetworkButtons();
        });
        toggleCodeDisplay.onClick.AddListener(()=>{
            codeObfuscator.SetActive(!codeObfuscator.activeInHierarchy);
        });
    }
    async void establishConnection(){
        await UnityServices.InitializeAsync();
        AuthenticationService.Instance.SignedIn += () =>{
            Debug.Log("Signed in to relay at ID: " + AuthenticationService.Instance.PlayerId);
        };
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        optionsHider.SetActive(false);
    }
    async Task<string> createRelay(){
        Allocation a=await RelayService.Instance.CreateAllocationAsync(31);
        _networkManager.TransportManager.GetTransport<FishyUnityTransport>().SetRelayServerData(AllocationUtils.ToRelayServerData(a,"dtls"));
        string jc=await RelayService.Instance.GetJoinCodeAsync(a.AllocationId);
        print("join at: "+jc);
        codeDisplay.text=jc;
        codeDisplayParent.SetActive(true);
        if(_networkManager.ServerManager.StartConnection()){_networkManager.ClientManager.StartConnection();return jc;}
        else{return null;}
    }
    async Task<bool> joinServer(string joinCode){
        print("Joining server: "+joinCode);
        if(string.IsNullOrEmpty(joinCode)){return false;}
        JoinAllocation a=await RelayService.Instance.JoinAllocationAsync(joinCode);
        codeDisplay.text=joinCode;
        codeDisplayParent.SetActive(true);
        _networkManager.TransportManager.GetTransport<FishyUnityTransport>().SetRelayServerData(AllocationUtils.ToRelayServerData(a,"dtls"));
        return ((!string.IsNullOrEmpty(joinCode)))?_networkManager.ClientManager.StartConnection():false;
    }
    public void hideNetworkButtons(){
        gameObject.SetActive(false);
    }
}
