/*
 * Runs the online lobby menu. It finds the Tugboat, Unity Transport and Multipass components on
 * the network manager object, signs in to Unity Services anonymously, and wires up the host, join
 * and code-visibility buttons. Hosting creates a Relay allocation, shows its join code, and starts
 * the server and then the client. Joining turns a typed code into an allocation and starts only
 * the client. Both paths switch Multipass to the Unity transport, hide the menu, and pass their
 * task to showNetworkButtonsIfFailed. disableStartButton stops a second start while one is
 * pending.
 */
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
            // Tugboat stays the client transport until an online button switches Multipass to the
            // Unity transport.
            _m.SetClientTransport(t);
        }
        else{Debug.LogError("No multipass :(");}
        // establishConnection is async void, so Start carries on before sign-in finishes;
        // optionsHider stays active until sign-in completes.
        establishConnection();
        
        Instance=this;
        nameField.text="guest-"+UnityEngine.Random.Range(0,999);
        onlineHostButton.onClick.AddListener(()=>{
            _m.SetClientTransport(f);
            CLIENT_ClientManager.Instance.playerName=nameField.text;
            Task<string> hosting=null;
            // A click while a start is pending creates no task, so nothing is started and no
            // recovery is scheduled.
            if(!disableStartButton){
                hosting=createRelay();
            }
            disableStartButton=true;
            hideNetworkButtons();
            if(hosting!=null){showNetworkButtonsIfFailed(hosting);}
        });
        onlineClientButton.onClick.AddListener(()=>{
            _m.SetClientTransport(f);
            CLIENT_ClientManager.Instance.playerName=nameField.text;
            Task<bool> joining=null;
            if(!disableStartButton){
                joining=joinServer(codeField.text);
                
            }
            disableStartButton=true;
            hideNetworkButtons();
            if(joining!=null){showNetworkButtonsIfFailed(joining);}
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
        // 31 is the number of connections the allocation accepts, not counting the host.
        Allocation allocation=await RelayService.Instance.CreateAllocationAsync(31);
        // The relay data, using DTLS, must be on the transport before StartConnection, or the
        // connection would not go through Relay.
        _networkManager.TransportManager.GetTransport<FishyUnityTransport>().SetRelayServerData(AllocationUtils.ToRelayServerData(allocation,"dtls"));
        string joinCode=await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
        print("join at: "+joinCode);
        codeDisplay.text=joinCode;
        codeDisplayParent.SetActive(true);
        // The client starts only if the server started. A null result makes
        // showNetworkButtonsIfFailed restore the menu.
        if(_networkManager.ServerManager.StartConnection()){_networkManager.ClientManager.StartConnection();return joinCode;}
        else{return null;}
    }
    async Task<bool> joinServer(string joinCode){
        print("Joining server: "+joinCode);
        // An empty code returns false before any Relay call, which reopens the menu.
        if(string.IsNullOrEmpty(joinCode)){return false;}
        JoinAllocation allocation=await RelayService.Instance.JoinAllocationAsync(joinCode);
        codeDisplay.text=joinCode;
        codeDisplayParent.SetActive(true);
        _networkManager.TransportManager.GetTransport<FishyUnityTransport>().SetRelayServerData(AllocationUtils.ToRelayServerData(allocation,"dtls"));
        // The result is whether the client connection start was accepted.
        return !string.IsNullOrEmpty(joinCode)?_networkManager.ClientManager.StartConnection():false;
    }
    public void hideNetworkButtons(){
        // Deactivates this whole menu object; only showNetworkButtonsIfFailed turns it back on.
        gameObject.SetActive(false);
    }
    //A start that throws, or ends in null or false, shows the buttons again so that the user can retry.
    async void showNetworkButtonsIfFailed<T>(Task<T> start){
        // For the hosting task, any non-null code counts as success. For the joining task, only
        // true does, because false.Equals(false) is true.
        try{T result=await start;if(result!=null&&!result.Equals(false)){return;}}
        catch(Exception e){Debug.LogError(e.Message);}
        disableStartButton=false;
        gameObject.SetActive(true);
    }
}
