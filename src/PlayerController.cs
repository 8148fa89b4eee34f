/*
 * Drives one networked fighter; only the owning client reads input, moves the CharacterController
 * around the opponent (or relative to the camera while no opponent exists), applies gravity,
 * handles attack keys and ends the match when either health value reaches zero. Attacks play
 * locally and are mirrored to other clients by RPC, while HitSync checks range and the target's
 * Guard flag before telling the opponent's copies to react and lose health. Each client keeps its
 * own health plus a local estimate of the opponent's, lowered as its own hits land. canMove and
 * currentAnimation lock movement and attack input.
 */
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using Photon.Pun;
using DG.Tweening;
using System;

public class PlayerController : MonoBehaviourPun
{   

    //////// ---------------MOVIMIENTO DEL PERSONAJES---------- ////////////    
    public bool canMove = true;
    /// <summary>
    /// Raw axis values in the range -1 to 1, also fed to the Animator blend parameters.
    /// </summary>
    public float horizontalMove;
    public float verticalMove;
    public bool onGuard;
    /// <summary>
    /// Set by onAnimation and cleared by offAnimation; while true, fightController ignores every
    /// key.
    /// </summary>
    public bool currentAnimation;
    public float gravity = 9.8f;
    public float Speed;

    Vector3 movePlayer;
    /// <summary>
    /// Vertical speed: reset to a small downward value when grounded, grows more negative each
    /// airborne frame.
    /// </summary>
    public float fallVelocity;

    public CinemachineVirtualCamera mainCamera;
    Vector3 camForward;
    Vector3 camRight;

    Vector3 playerInput;

    // Reference to variables
    public CharacterController player;
    public Animator playerAnimatorController;
    private GameObject localplayer;

    // Variables for combat
    private GameObject opponent;
    private float hitDistance;
    public Slider healthBarPlayer;
    public Slider healthBarOpponent;
    public int currentHealth;
    public int currentHealthOpponent;
    /// <summary>
    /// Clone name captured before renaming, later used as this fighter's winner or loser name.
    /// </summary>
    private string playerString;

    // Variables for hit implemetation
    public GameObject PunchPosition;
    private GameObject HPunchPosition;
    private GameObject KickPosition;
    private ParticleSystem particle;
    private ParticleSystemRenderer particleRenderer;
    private Material particleMaterial;
    private GameObject particlesystem;

    //Variables coops
    PhotonView view;
    PhotonAnimatorView photonAnimatorView;

    //Audio
    public AudioClip[] sounds;
    AudioSource controlAudio;
    

    void Start()
    {
        player = GetComponent<CharacterController>();
        playerAnimatorController = GetComponent<Animator>();
        view = GetComponent<PhotonView>();
        photonAnimatorView = GetComponent<PhotonAnimatorView>();
        // Continuous syncing lets remote copies show guard, walk blend and win/lose poses;
        // one-shot triggers travel by RPC instead.
        photonAnimatorView.SetParameterSynchronized("Guard", PhotonAnimatorView.ParameterType.Bool, PhotonAnimatorView.SynchronizeType.Continuous);
        photonAnimatorView.SetParameterSynchronized("Horizontal", PhotonAnimatorView.ParameterType.Float, PhotonAnimatorView.SynchronizeType.Continuous);
        photonAnimatorView.SetParameterSynchronized("Vertical", PhotonAnimatorView.ParameterType.Float, PhotonAnimatorView.SynchronizeType.Continuous);
        photonAnimatorView.SetParameterSynchronized("win", PhotonAnimatorView.ParameterType.Bool, PhotonAnimatorView.SynchronizeType.Continuous);
        photonAnimatorView.SetParameterSynchronized("lose", PhotonAnimatorView.ParameterType.Bool, PhotonAnimatorView.SynchronizeType.Continuous);

        // The other player's copy keeps its name: only the local player's own fighter goes on
        if(!view.IsMine){
            return;
        }

        //Initialize the health bars
        healthBarPlayer = mainCamera.transform.Find("Canvas").transform.Find("HealthBarPlayer").GetComponent<Slider>();
        healthBarOpponent = mainCamera.transform.Find("Canvas").transform.Find("HealthBarOpponent").GetComponent<Slider>();
        currentHealth = 100;
        currentHealthOpponent = 100;
        healthBarPlayer.value = currentHealth;
        healthBarOpponent.value = currentHealthOpponent;

        // Initialize the localplayer and changes the name of the local player to Local player
        localplayer = GameObject.Find("felipe(Clone)");
        if(localplayer == null){
            localplayer = GameObject.Find("diego(Clone)");
        }
        if(localplayer == null){
            localplayer = GameObject.Find("brandy(Clone)");
        }

        playerString = localplayer.name;
        // After renaming, the clone-name searches in Update can only return the other fighter.
        localplayer.name = "Local player";

        // Initialize Hit Positions and rename them
        PunchPosition = GameObject.Find("PunchPosition");
        // Renaming keeps a later Find by the plain names from returning these same objects.
        PunchPosition.name = "PunchPosition1";
        HPunchPosition = GameObject.Find("HPunchPosition");
        HPunchPosition.name = "HPunchPosition1";
        KickPosition = GameObject.Find("KickPosition");
        KickPosition.name = "KickPositio1n";

        // Initialize particles variables
        particlesystem = GameObject.Find("CircleParticle");
        particle = particlesystem.GetComponent<ParticleSystem>();
        particleRenderer = particlesystem.GetComponent<ParticleSystemRenderer>();
        // Renderer.material gives this renderer its own material instance, so fading it leaves
        // other renderers' materials unchanged.
        particleMaterial = particleRenderer.material;
        
    }

    void Update()
    {

        //Multiplayer Controller
        if (view.IsMine){
            //Handle Input
            horizontalMove = Input.GetAxis("Horizontal");
            verticalMove= Input.GetAxis("Vertical");
            playerInput = new Vector3(horizontalMove, 0, verticalMove);
            // Stops diagonals being faster: input (1,0,1) has length 1.414 and becomes about
            // (0.707,0,0.707).
            playerInput = Vector3.ClampMagnitude(playerInput, 1);
            playerAnimatorController.SetFloat("Horizontal", horizontalMove);
            playerAnimatorController.SetFloat("Vertical", verticalMove);

            //Find oppoent if there is no
            if(opponent == null){
                opponent = GameObject.Find("felipe(Clone)");
            }
            if(opponent == null){
                opponent = GameObject.Find("diego(Clone)");
            }
            if(opponent == null){
                opponent = GameObject.Find("brandy(Clone)");
            }

            //Cam follows opponent
            if (opponent != null){
                mainCamera.LookAt = opponent.transform.Find("FollowTarget");
            }

            if (opponent != null){
                //player and oppoent can not have the same y or the same position
                Vector3 playerDirection = (opponent.transform.position-player.transform.position);
                // Flattening keeps the fighters level; if both stand at the same x and z the
                // vector normalizes to zero and forward movement stops.
                playerDirection.y = 0;
                playerDirection.Normalize();
                // Perpendicular sideways axis: facing (0,0,1), Cross with (0,-1,0) gives (1,0,0),
                // so horizontal input circles the opponent while vertical input closes or opens
                // distance.
                Vector3 sideMove = Vector3.Cross(playerDirection, Vector3.down);
                sideMove.Normalize();
                movePlayer = (playerInput.x*sideMove + playerInput.z*playerDirection)*Speed;

                //Look at oppoent
                Vector3 lookDirection = opponent.transform.position;
                // Sent to all clients, this one included, so every copy of this fighter turns the
                // same way.
                base.photonView.RPC("lookAtOpponent",RpcTarget.All,new object[] {lookDirection});
            }
            else if (opponent == null)
            {
                camDirection();

                // Camera-relative movement used only while no opponent is present.
                movePlayer = playerInput.x*camRight + playerInput.z*camForward;
                movePlayer*=Speed;

                player.transform.LookAt(player.transform.position+movePlayer);
            }
            // Runs after the horizontal move is built, since it overwrites only the y component.
            setGravity();      

            if(canMove){
                // movePlayer is a velocity; scaling by deltaTime turns it into this frame's
                // displacement.
                player.Move(movePlayer*Time.deltaTime);
            } 
            
            // Fights
            fightController(opponent);

            //If player winner or loser
            if (currentHealth <= 0)
            {
                
                // Names are stored without "(Clone)" because Winscreen passes them straight to
                // Resources.Load.
                PlayerPrefs.SetString("WinnerName", opponent.name.Replace("(Clone)", ""));
                PlayerPrefs.SetString("LoserName", playerString.Replace("(Clone)", ""));
                playerAnimatorController.SetBool("lose", true);
                canMove = false;
                // Poses fighter and camera at fixed spots and detaches the camera before the scene
                // change.
                player.transform.position = new Vector3(0f, 0f, 0f); 
                player.transform.eulerAngles = new Vector3(0f, 0f, 0f); 
				mainCamera.transform.position = new Vector3(0f, 1f, 4f);
                mainCamera.transform.eulerAngles  = new Vector3(0f, 180f, 0f);
                mainCamera.Follow = null;
                mainCamera.LookAt = null;
                PhotonNetwork.LoadLevel("Winscreen");

            }
            else if (currentHealthOpponent <= 0)
            {
                
                // Same ending with roles swapped: this fighter wins and is placed at (1,0,2).
                PlayerPrefs.SetString("LoserName", opponent.name.Replace("(Clone)", ""));
                PlayerPrefs.SetString("WinnerName", playerString.Replace("(Clone)", ""));
                playerAnimatorController.SetBool("win", true);
                
                canMove = false; 
                player.transform.position = new Vector3(1f, 0f, 2f); 
                player.transform.eulerAngles = new Vector3(0f, 0f, 0f); 
				mainCamera.transform.position = new Vector3(0f, 1f, 4f);
                mainCamera.transform.eulerAngles  = new Vector3(0f, 180f, 0f);
                mainCamera.Follow = null;
                mainCamera.LookAt = null;
                PhotonNetwork.LoadLevel("Winscreen");

            }
        }
    }

    public void fightController(GameObject opponent){
        // Fetched on every call, once per frame.
        controlAudio = GetComponent<AudioSource>();
        // Plays the hit animation if no animation is already playing
        if(currentAnimation==false){
            // Each attack sets range and damage: O is 1.5 and 5, P is 1.8 and 10, K is 2 with a
            // low hit and 15.
            if(Input.GetKeyDown(KeyCode.O)){     // left punch
                controlAudio.PlayOneShot(sounds[0]);
                playerAnimatorController.SetTrigger("Punch");
                // Only Others, since the trigger is already set on this copy.
                view.RPC("SyncPunch", RpcTarget.Others);
                hitDistance = 1.5f;
                if(opponent != null){
                    HitSync(opponent, hitDistance, false, 5);
                }
            }
            if(Input.GetKeyDown(KeyCode.P)){     // right punch
                controlAudio.PlayOneShot(sounds[1]);
                playerAnimatorController.SetTrigger("HPunch");
                view.RPC("SyncHPunch", RpcTarget.Others);
                hitDistance = 1.8f;
                if(opponent != null){
                    HitSync(opponent, hitDistance, false, 10);
                }
            }
            if(Input.GetKeyDown(KeyCode.K)){     // kick
                controlAudio.PlayOneShot(sounds[2]);
                playerAnimatorController.SetTrigger("Kick");
                view.RPC("SyncKick", RpcTarget.Others);
                hitDistance = 2f;
                if(opponent != null){
                    HitSync(opponent, hitDistance, true, 15);
                }
            }
            // Guarding freezes movement and sets the synced Guard flag, which an attacker's
            // HitSync reads to cancel damage.
            if(Input.GetKeyDown(KeyCode.Space)){      // guard
                controlAudio.PlayOneShot(sounds[3]);
                canMove = false;
                playerAnimatorController.SetBool("Guard", true);
                
            }
            if(Input.GetKeyUp(KeyCode.Space)){
                canMove = true;
                playerAnimatorController.SetBool("Guard", false);
            }
        }

    }

    // Revise that players are valid
    void HitSync(GameObject opponent, float hitDistance, bool islowhit, int damage){
        // Distance is measured in 3D; at 1.6 apart, O (1.5) misses while P (1.8) and K (2) land.
        float distance = Vector3.Distance(player.transform.position, opponent.transform.position);
        // Reads the Guard value the opponent's owner synced through PhotonAnimatorView.
        if(hitDistance >= distance && ! opponent.GetComponent<Animator>().GetBool("Guard")){
            if(!islowhit){
                // Setting the trigger on the local copy gives immediate feedback; the RPC below
                // reaches the opponent's owner, who deducts real health.
                opponent.GetComponent<Animator>().SetTrigger("GetHit");
            }else{
                opponent.GetComponent<Animator>().SetTrigger("LowHit");
            }
            
            opponent.GetComponent<PhotonView>().RPC("playHitAnimation",RpcTarget.Others,new object[] {islowhit, damage});
            // Updates only this client's estimate of the opponent's health.
            syncOpponentHealth(damage);
        }
    }

    /// <summary>
    /// Flattens the camera axes so looking down does not slow or tilt movement.
    /// </summary>
    void camDirection(){
        camForward = mainCamera.transform.forward;
        camRight = mainCamera.transform.right;
        camForward.y = 0;
        camRight.y = 0;
        camForward = camForward.normalized;
        camRight = camRight.normalized;
    }

    void setGravity(){
        if(player.isGrounded){
            // At 30 fps with gravity 9.8, grounded gives about -0.33 per frame, keeping isGrounded
            // true; airborne frames add another -0.33 each.
            fallVelocity = -gravity*Time.deltaTime;
            movePlayer.y = fallVelocity;
        }else{
            fallVelocity-=gravity*Time.deltaTime;
            movePlayer.y = fallVelocity;
        }
    }

    /// <summary>
    /// An empty OnAnimatorMove stops the Animator applying root motion, so only player.Move
    /// positions the fighter.
    /// </summary>
    void OnAnimatorMove(){
    }

    
    #region logica para estar quieto o caminar empujado por los puñetazos
    void beginAnimation(){
        canMove = false;
    }

    void endAnimation(){
        
        canMove = true;
    }

    void onAnimation(){
        currentAnimation = true;
    }

    void offAnimation(){
        currentAnimation = false;
    }

    #endregion

    //Funcion para dar y recibir daño
    void Hit(int TypeOfHit){

        // Uses the hitDistance left by the last attack key and the opponent found in Update;
        // TypeOfHit 0, 1 and 2 pick the punch, heavy punch and kick positions.
        float distance = Vector3.Distance(player.transform.position, opponent.transform.position);
        if(hitDistance >= distance){
            try {
                if(TypeOfHit == 0){
                    PlayParticleAtPosition(PunchPosition.transform.position);
                }
                else if(TypeOfHit == 1){
                    PlayParticleAtPosition(HPunchPosition.transform.position);
                }
                else if(TypeOfHit == 2){
                    PlayParticleAtPosition(KickPosition.transform.position);
                }
            }
            catch(Exception){
            }
        }
    }

    // Plays in /void Hit(int TypeOfHit)/ in hit cases
    public void PlayParticleAtPosition(Vector3 pos)
    {   
        var main = particle.main;        
        particlesystem.transform.position = pos;
        particle.Play();
        // Snaps alpha to 1 instantly, then fades to 0 over the particle lifetime; with a 0.5 s
        // lifetime it is invisible after 0.5 s.
        particleMaterial.DOFade(1, 0);
        particleMaterial.DOFade(0, main.startLifetime.constant).SetEase(Ease.InExpo);
    }

    // Function to apply the damage to the opponent and update its health bar
    void syncOpponentHealth(int damage){
        // No lower bound: 10 minus 15 gives -5, which the <= 0 check in Update still catches.
        currentHealthOpponent -= damage;
        healthBarOpponent.value = currentHealthOpponent;
    }

    // start the coop functions
    [PunRPC]
    void lookAtOpponent(Vector3 opponentPosition){
        player.transform.LookAt(new Vector3(opponentPosition.x, opponentPosition.y, opponentPosition.z));
    }

    [PunRPC]
    void SyncPunch(){
        // Runs on other clients' copies to mirror the attack the owner already animated.
        playerAnimatorController.SetTrigger("Punch");
    }

    [PunRPC]
    void SyncHPunch(){
        playerAnimatorController.SetTrigger("HPunch");
    }

    [PunRPC]
    void SyncKick(){
        playerAnimatorController.SetTrigger("Kick");
    }

    [PunRPC]
    void playHitAnimation(bool islowhit, int damage){
        if(!islowhit){
            playerAnimatorController.SetTrigger("GetHit");
        }else{
            playerAnimatorController.SetTrigger("LowHit");
        }
        // On the owner's client this lowers real health, which its Update checks for a loss.
        currentHealth -= damage;
        healthBarPlayer.value = currentHealth;
    }



}
