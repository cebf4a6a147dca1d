/*
 * Moves a CharacterController-driven actor horizontally toward points on a stage path from
 * PathManager, with gravity, optional automatic jumps at reached nodes and Spine animation
 * changes. Start picks the path and, through the followingPath setter, lets NearestNode choose the
 * first target. Each Update runs UpdateMotion, which steers toward the current node and advances
 * it with NextPathNode once close enough, then ProcessMotion, which adds vertical velocity and
 * gravity and moves the controller. When none of the actor's own nodes lies within 100 units, it
 * first travels the shared general path to where that path comes closest to its own, then rejoins
 * there.
 */
using UnityEngine;

using Gallanix.PlatformSystem;

using DG.Tweening;

[System.Serializable]
public class GameActor : MonoBehaviour
{
    public EmotionMonster emotimonster;

    //BEGIN CLASSES
    [System.Serializable]
    public class ActorMotionSet
    {
        //MOTION
        public float speed;
        /// <summary>
        /// Upward velocity in units per second given when a jump starts at a reached node; gravity
        /// then reduces it each frame.
        /// </summary>
        public float jumpForce;

        /// <summary>
        /// Units per second taken off the vertical velocity each second; at 21 and a 0.02 s frame
        /// that is 0.42 per frame.
        /// </summary>
        public float Gravity = 21f;

        //Terminal Velocity
        [Range(0, 100)]
        public float _terminalVelocity = 20f;

        //Animations
        public TelneRen.Spine.SpineAnimationPlayer animationTarget;
    }

    [System.Serializable]
    public class ActorPathSet
    {
        //PATH
        public bool usePath;
        public int pathNumber;
        /// <summary>
        /// Only read when pingPong is false; forward wraps from the last node to the first,
        /// backward from the first to the last.
        /// </summary>
        public bool pathDirrection; //True = Forward, False = Backwards
        /// <summary>
        /// Takes precedence over pathDirrection: the index reverses at either end instead of
        /// wrapping.
        /// </summary>
        public bool pingPong;

        /// <summary>
        /// Distance on the x/y plane below which the current node counts as reached.
        /// </summary>
        public float distanceToNode;
        public bool jumpOnNode;
    }

    //END CLASSES

    private PathManager _pathManager;
    [HideInInspector]
    public Transform myTransform;
    [HideInInspector]
    public CharacterController actorController;

    public ActorMotionSet motionSet;

    [HideInInspector]
    public Vector3 moveVector;

    /// <summary>
    /// Vertical speed carried between frames; UpdateMotion reloads it from moveVector.y, which
    /// still holds last frame's velocity after gravity.
    /// </summary>
    private float _verticalVelocity;
    private bool _jumping;

    public ActorPathSet pathSet;

    [HideInInspector]
    public PathManager.ActorPath actorPath;
    private bool _followingPath;
    /// <summary>
    /// Indexes the actor's own path, or the general path while _onStagePath is true.
    /// </summary>
    private int _targetNode;
    /// <summary>
    /// _exitNode is where the actor leaves the general path and _resumeNode where it rejoins its
    /// own path; NearestNode sets both.
    /// </summary>
    private int _exitNode;
    private int _resumeNode;
    private float _distance;
    private float _reciprocalDistance;
    private float _lastDistance = 100000;
    private Vector3 _currentNodePosition;

    /// <summary>
    /// True while the actor is travelling the general path on its way to its own path.
    /// </summary>
    private bool _onStagePath;
    private bool _stagePathDirection;
    private bool _pingPongDirrecction = true;

    private void Awake()
    {
        // Cached here because Start and every frame rely on them; the PathManager lookup takes the
        // first active one in the scene.
        myTransform = this.transform;
        actorController = GetComponent<CharacterController>();
        _pathManager = FindObjectOfType<PathManager>();
    }

    // Use this for initialization
    void Start()
    {
        // actorPath must be set before followingPath is assigned, since the setter calls
        // NearestNode, which reads actorPath.path. Without usePath the setter turns following
        // straight back off.
        if (pathSet.usePath) { actorPath = _pathManager.stagePaths[pathSet.pathNumber]; }
        followingPath = true;

        if (motionSet.animationTarget != null)
        {
            if (pathSet.usePath)
            {
                motionSet.animationTarget.Play(0, "Walk", 1, true);
            }
            else
            {
                motionSet.animationTarget.Play(0, "Idle", 1, true);
            }                        
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        // Once the linked monster is killed, no gravity, movement or path logic runs.
        if (emotimonster.killed)
        {
            return;
        }
        UpdateMotion();
        ProcessMotion();
    }

    //Update
    private void UpdateMotion()
    {
        // Keep last frame's vertical velocity before moveVector is cleared; only x is rebuilt each
        // frame.
        _verticalVelocity = moveVector.y;

        moveVector = Vector3.zero;

        if (_jumping)
        {
            // Landing ends the jump and returns to the walk animation; this check runs before a
            // new jump can start in the same frame.
            if (actorController.isGrounded)
            {
                _jumping = false;

                if (motionSet.animationTarget != null)
                {
                    motionSet.animationTarget.Play(0, "Walk", 1, true);
                }
            }
        }

        

        if (followingPath)
        {            
            // FollowTarget sets x velocity toward the node and returns the distance; inside
            // distanceToNode the next node becomes the target.
            if (FollowTarget(_currentNodePosition) < pathSet.distanceToNode)
            {
                NextPathNode();

                //Auto jump on node
                if (pathSet.jumpOnNode)
                {
                    // Replaces the carried vertical velocity; ProcessMotion applies it later this
                    // frame.
                    _verticalVelocity = motionSet.jumpForce;
                    _jumping = true;

                    if (motionSet.animationTarget != null)
                    {
                        motionSet.animationTarget.Play(0, "Jump", 1, false);
                    }
                }
                
            }
        }
    }

    private void ProcessMotion()
    {
        // z is forced to 0 so the actor stays on its plane.
        moveVector = new Vector3(moveVector.x, _verticalVelocity, 0f);

        //Apply Gravity
        ApplyGravity();

        actorController.Move(moveVector * Time.deltaTime);
    }
    
    void ApplyGravity()
    {// Apply gravity
        // Gravity is added only while falling slower than terminal velocity; e.g. at -19.8 with
        // gravity 21 and a 0.02 s frame it becomes -20.22 once and then stays.
        if (moveVector.y > -motionSet._terminalVelocity)
        { 
            moveVector = new Vector3(moveVector.x,moveVector.y - motionSet.Gravity * Time.deltaTime, 0);
        }

        // While grounded, downward speed is capped at -1 so it does not build up on the floor, yet
        // the controller still pushes down each move.
        if (actorController.isGrounded && moveVector.y < -1)
        {              
            moveVector = new Vector3(moveVector.x, -1, 0);
        }
    }

    /// <summary>
    /// Steers only horizontally: x velocity becomes plus or minus speed by which side the target is
    /// on. A target straight above or below counts as left. Returns the x/y distance, ignoring z.
    /// </summary>
    public float FollowTarget(Vector3 targetPos)
    {
        Vector2 target = new Vector2(targetPos.x, targetPos.y);
        Vector2 me = new Vector2(myTransform.position.x, myTransform.position.y);

        float distance = Vector2.Distance(me, target);

        float distaX = target.x - me.x;

        if (distaX > 0)
        {
            distaX = 1;
        }
        else
        {
            distaX = -1;
        }
        
        moveVector = new Vector3(motionSet.speed * distaX, moveVector.y, 0);

        // Moving right gives scale x of -1, moving left gives 1.
        myTransform.localScale = new Vector3(-distaX, 1, 1);
        
        return distance;
    }

    /// <summary>
    /// Setting true re-runs NearestNode for a fresh target, or falls back to false when usePath is
    /// off; setting false only stops following.
    /// </summary>
    public bool followingPath
    {
        get
        {
            return _followingPath;
        }
        set
        {                        
            _followingPath = value;                       
            if (_followingPath)
            {                
                if (pathSet.usePath)
                {                    
                    NearestNode();
                }
                else 
                {                    
                    _followingPath = false;
                }
            }
        }
    }

    /// <summary>
    /// Own path: ping-pong bounces at the ends (Count 4, index 3 forward becomes 2 and reverses);
    /// otherwise forward wraps 3 to 0 and backward 0 to 3. General path: walks toward _exitNode,
    /// bouncing at its ends, and on reaching it switches to _resumeNode.
    /// </summary>
    private void NextPathNode()
    {                
        if (!_onStagePath)
        {
            if (pathSet.pingPong)
            {
                if (_pingPongDirrecction)
                {
                    if (_targetNode + 1 >= actorPath.path.Count)
                    {
                        _targetNode--;
                        _pingPongDirrecction = false;
                    }
                    else
                    {
                        _targetNode++;
                    }
                }
                else
                {
                    if (_targetNode - 1 < 0)
                    {
                        _targetNode++;
                        _pingPongDirrecction = true;
                    }
                    else
                    {
                        _targetNode--;
                    }
                }
            }
            else if (pathSet.pathDirrection)
            {
                if (_targetNode + 1 >= actorPath.path.Count)
                {
                    _targetNode = -1;
                }
                _targetNode++;
            }
            else
            {
                if (_targetNode - 1 < 0)
                {
                    _targetNode = actorPath.path.Count;
                }
                _targetNode--;
            }

            _currentNodePosition = _pathManager.stagePaths[pathSet.pathNumber].path[_targetNode];
        }
        else
        {
            // Back onto the actor's own path at the node NearestNode paired with the exit.
            if (_targetNode == _exitNode)
            {
                _targetNode = _resumeNode;
                _onStagePath = false;
            }
            else if (_stagePathDirection)
            {
                if (_targetNode + 1 >= _pathManager.generalPath.path.Count)
                {
                    _targetNode--;
                    _stagePathDirection = false;
                }
                else
                {
                    _targetNode++;
                }
            }
            else
            {
                if (_targetNode - 1 < 0)
                {
                    _targetNode++;
                    _stagePathDirection = true;
                }
                else
                {
                    _targetNode--;
                }
            }

            _currentNodePosition = _onStagePath ? _pathManager.generalPath.path[_targetNode] : _pathManager.stagePaths[pathSet.pathNumber].path[_targetNode];
        }
    }

    /// <summary>
    /// Own-path nodes count only within 100 units, and the closest becomes the target. If none
    /// qualifies, the closest general-path node becomes the target, and the closest pair of
    /// own-path and general-path nodes sets where to leave and rejoin.
    /// </summary>
    private void NearestNode()
    {        
        bool onStagePath = false;
        _distance = 0;
        _lastDistance = 100;

        //Check targets for nearest path node
        for (int i = 0; i < actorPath.path.Count; i++)
        {
            Vector2 target = new Vector2(actorPath.path[i].x, actorPath.path[i].y);
            Vector2 me = new Vector2(myTransform.position.x, myTransform.position.y);

            _distance = Vector2.Distance(me, target);

            _distance = Mathf.Abs(_distance);

            if (_distance < _lastDistance)
            {
                // Records that an own-path node was in range; if it stays false the general path
                // is used.
                onStagePath = true;
                _targetNode = i;
                _lastDistance = _distance;
                _onStagePath = false;
            }
        }
        
        //Check targets for nearest stage node
        if (!onStagePath)
        {            
            _lastDistance = 100000;

            for (int i = 0; i < _pathManager.generalPath.path.Count; i++)
            {
                Vector2 target = new Vector2(_pathManager.generalPath.path[i].x, _pathManager.generalPath.path[i].y);
                Vector2 me = new Vector2(myTransform.position.x, myTransform.position.y);

                _distance = Vector2.Distance(me, target);

                _distance = Mathf.Abs(_distance);

                if (_distance < _lastDistance)
                {                    
                    _targetNode = i;
                    _lastDistance = _distance;
                    _onStagePath = true;
                }
            }

            //get exit
            _lastDistance = 100000;
            // Compares every own-path node with every general-path node.
            for (int i = 0; i < actorPath.path.Count; i++)
            {
                for (int y = 0; y < _pathManager.generalPath.path.Count; y++)
                {
                    Vector2 target = new Vector2(actorPath.path[i].x, actorPath.path[i].y);
                    Vector2 me = new Vector2(_pathManager.generalPath.path[y].x, _pathManager.generalPath.path[y].y);

                    _distance = Vector2.Distance(me, target);

                    _distance = Mathf.Abs(_distance);

                    if (_distance < _lastDistance)
                    {
                        _exitNode = y;
                        _resumeNode = i;
                        _lastDistance = _distance;                        
                    }

                }
            }
            

            // Walk toward higher indices when the exit lies ahead of the start node; on equal
            // indices the first reached node is already the exit.
            if (_exitNode > _targetNode)
            {
                _stagePathDirection = true;
            }
            else
            {
                _stagePathDirection = false;
            }

            _currentNodePosition = _pathManager.generalPath.path[_targetNode];
        }
        else
        {
            _currentNodePosition = _pathManager.stagePaths[pathSet.pathNumber].path[_targetNode];
        }
    }
}
