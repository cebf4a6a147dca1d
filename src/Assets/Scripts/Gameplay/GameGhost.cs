/*
 * Moves a flying enemy in x and y without gravity, either chasing the object tagged Player or
 * patrolling a stage path from PathManager. Each Update first asks the GameManager whether a
 * battle is running and, if so, parks the ghost on the first node of its path. Otherwise
 * UpdateMotion sets moveVector and ProcessMotion moves the CharacterController by it. Within 45
 * units of the player it chases; beyond that it walks its path, with NearestNode picking a start
 * and NextPathNode advancing. When none of its own nodes is within 100 units, it detours along the
 * shared general path.
 */
using UnityEngine;

using DG.Tweening;

namespace Gallanix
{
    [System.Serializable]
    public class GameGhost : MonoBehaviour
    {
        private GameManager _gameManagerObj;
        /// <summary>
        /// Looked up by the GameManager tag on first access and cached; while no such object exists
        /// it stays null and is searched for again next time.
        /// </summary>
        private GameManager GameManagerObj
        {
            get
            {
                if (_gameManagerObj == null)
                {
                    GameObject go = GameObject.FindWithTag("GameManager");
                    if (go != null)
                    {
                        _gameManagerObj = go.GetComponent<GameManager>();
                    }
                }

                return _gameManagerObj;
            }
        }

        private PathManager _pathManager;

        //BEGIN CLASSES
        [System.Serializable]
        public class ActorMotionSet
        {
            //MOTION
            public float speedX;
            /// <summary>
            /// Multipliers on the normalized direction's x and y parts, so horizontal and vertical
            /// speed can differ.
            /// </summary>
            public float speedY;
        }

        [System.Serializable]
        public class ActorPathSet
        {
            //PATH
            public bool usePath;
            public int pathNumber;
            /// <summary>
            /// Only matters when pingPong is off; forward wraps last to first, backward first to
            /// last.
            /// </summary>
            public bool pathDirrection; //True = Forward, False = Backwards
            public bool pingPong;

            /// <summary>
            /// Reach radius on the x/y plane that triggers the next node.
            /// </summary>
            public float distanceToNode;
        }

        //END CLASSES
                
        [HideInInspector]
        public Transform myTransform;
        [HideInInspector]
        public CharacterController actorController;

        [HideInInspector]
        public Transform _player;
        
        public ActorMotionSet motionSet;
        
        /// <summary>
        /// Velocity in units per second, rebuilt from zero in every UpdateMotion.
        /// </summary>
        private Vector3 moveVector;

        private bool _onFight = false;

        private float _distanceToPlayer;

        /// <summary>
        /// Armed when the ghost gets within 12 units of the player; enables the reset when the
        /// player later pulls away past 25.
        /// </summary>
        private bool _beenNearPlayer = false;

        public ActorPathSet pathSet;
        
        [HideInInspector]
        public PathManager.ActorPath actorPath;
        private bool _followingPath;
        /// <summary>
        /// Indexes the ghost's own path, or the general path while _onStagePath is true.
        /// </summary>
        private int _targetNode;
        /// <summary>
        /// _exitNode and _resumeNode mark where the ghost leaves the general path and where it
        /// rejoins its own.
        /// </summary>
        private int _exitNode;
        private int _resumeNode;
        private float _distance;
        private float _reciprocalDistance;
        private float _lastDistance = 100000;
        private Vector3 _currentNodePosition;

        private bool _onStagePath;
        private bool _stagePathDirection;
        private bool _pingPongDirrecction = true;
                

        private void Awake()
        {
            _pathManager = FindObjectOfType<PathManager>();
            myTransform = this.transform;
            actorController = GetComponent<CharacterController>();
            // The player is found by tag once here, so a Player object must exist when this ghost
            // wakes.
            _player = GameObject.FindGameObjectWithTag("Player").transform;
        }

        // Use this for initialization
        void Start()
        {
            // actorPath is assigned first because the followingPath setter immediately calls
            // NearestNode on it.
            if (pathSet.usePath) { actorPath = _pathManager.stagePaths[pathSet.pathNumber]; }
            followingPath = true;
        }

        // Update is called once per frame
        void Update()
        {

            //When fight is active
            if (GameManagerObj.IsCurrentlyInBattle())
            {
                // During a battle the ghost is held on the first node of its configured stage path
                // and no motion is computed.
                myTransform.position = _pathManager.stagePaths[pathSet.pathNumber].path[0];
                return;
            }

            UpdateMotion();
            ProcessMotion();
        }

        //Update
        private void UpdateMotion()
        {
            // Cleared every frame so the ghost stands still when neither chasing nor following a
            // path.
            moveVector = Vector3.zero;

            _distanceToPlayer = DistanceToPlayer();

            //Follow player
            if (_distanceToPlayer < 45)
            {
                // Within 45 units the player overrides path following.
                FollowTarget(_player.position);

                if (_distanceToPlayer < 12)
                {
                    _beenNearPlayer = true;
                }

                // Under 12 arms the flag; over 25 while still under 45 teleports the ghost to its
                // path start and clears it. E.g. distances 10 then 30 trigger the reset, but 20
                // then 30 do not.
                if (_beenNearPlayer && _distanceToPlayer > 25)
                {
                    _beenNearPlayer = false;
                    myTransform.position = _pathManager.stagePaths[pathSet.pathNumber].path[0];
                }
            }
            else if (followingPath)
            {
                // Path movement resumes toward whichever node was targeted before the chase.
                if (FollowTarget(_currentNodePosition) < pathSet.distanceToNode)
                {
                    NextPathNode();
                }
            }
        }

        private void ProcessMotion()
        {
            // The ghost moves by exactly moveVector scaled to this frame, with no gravity.
            actorController.Move(moveVector * Time.deltaTime);
        }

        /// <summary>
        /// Measured on the x/y plane only.
        /// </summary>
        public float DistanceToPlayer()
        {
            Vector2 target = new Vector2(_player.position.x, _player.position.y);
            Vector2 me = new Vector2(myTransform.position.x, myTransform.position.y);

            return Vector2.Distance(me, target);
        }

        /// <summary>
        /// Velocity follows the normalized direction to the target, scaled per axis. E.g. an offset
        /// of (3, 4) gives direction (0.6, 0.8), so speedX 5 and speedY 2 give (3, 1.6). On the
        /// target itself the direction is zero. Returns the x/y distance.
        /// </summary>
        public float FollowTarget(Vector3 targetPos)
        {
            Vector2 target = new Vector2(targetPos.x, targetPos.y);
            Vector2 me = new Vector2(myTransform.position.x, myTransform.position.y);

            float distance = Vector2.Distance(me, target);

            float distaX = target.x - me.x;

            Vector2 dir = target - me;
            dir = Vector3.Normalize(dir);

            // Used only for facing; an offset of zero counts as left.
            if (distaX > 0)
            {
                distaX = 1;
            }
            else
            {
                distaX = -1;
            }

            moveVector = new Vector3(motionSet.speedX * dir.x, motionSet.speedY * dir.y, 0);

            // Scale x is -1 when the target is to the right.
            myTransform.localScale = new Vector3(-distaX, 1, 1);

            return distance;
        }

        /// <summary>
        /// Setting true picks a fresh target with NearestNode, or falls back to false when usePath
        /// is off.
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
        /// Advances _targetNode one step on whichever path is active; on the general path it heads
        /// for _exitNode and then switches back to the ghost's own path at _resumeNode.
        /// </summary>
        private void NextPathNode()
        {
            if (!_onStagePath)
            {
                if (pathSet.pingPong)
                {
                    if (_pingPongDirrecction)
                    {
                        // At the last index step back one and reverse; e.g. Count 5 at index 4
                        // goes to 3.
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
                        // -1 then ++ lands on index 0.
                        _targetNode = -1;
                    }
                    _targetNode++;
                }
                else
                {
                    if (_targetNode - 1 < 0)
                    {
                        // Count then -- lands on the last index.
                        _targetNode = actorPath.path.Count;
                    }
                    _targetNode--;
                }

                _currentNodePosition = _pathManager.stagePaths[pathSet.pathNumber].path[_targetNode];
            }
            else
            {
                // Reaching the exit switches back to the ghost's own path.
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
        /// Own-path nodes qualify only within 100 units. Otherwise the closest general-path node is
        /// the start, and the closest own-path and general-path node pair gives the exit and resume
        /// points.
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
                    // Records that an own-path node was in range; if it stays false the general
                    // path is used.
                    onStagePath = true;
                    _targetNode = i;
                    _lastDistance = _distance;
                    _onStagePath = false;
                }
            }
        

            //Check targets for nearest stage node
            if (!onStagePath)
            {
                // Fallback search of the general path with a much larger starting limit.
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
                // Compares every own-path node with every general-path node to find the closest
                // pair.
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

                // Head toward higher indices when the exit lies ahead of the start node.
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

}
