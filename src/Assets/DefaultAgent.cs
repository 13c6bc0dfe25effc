/*
 * Drives an ML-Agents agent that pushes a Rigidbody toward pellets supplied by the sibling
 * GoalManagerScript, one target at a time. Each action step, MoveAgent applies the force, shapes
 * the reward from the change in distance to the current target, and ends the episode after
 * _minSteps steps without a pickup. OnCollisionEnter rewards a pellet touch and then either ends
 * the episode once all pellets are collected or switches to the next closest one. Initialize must
 * run first because the other methods use the Rigidbody and goal manager it caches.
 */
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.InputSystem;

public class DefaultAgent : Agent
{
    [SerializeField] private Vector2 agentPosition;
    [SerializeField] private Vector2 agentVelocity;
    [SerializeField] private Vector2 relativeTargetPosition;
    [SerializeField] private float _speed = 100f;
    [SerializeField] private float _maxSpeed = 25f;

    [SerializeField] private float _currTargetDistance;
    [SerializeField] private Vector3 _relativeTargetPosition;
    [SerializeField] private Vector2 _movement;
    [SerializeField] private bool _shoot;
    [SerializeField] private int _targetsFound;
    [SerializeField] private int _countSteps;

    private Rigidbody _rb;
    private GameObject _env;
    private GoalManagerScript _goalManager;
    private Vector3 _startingPosition;
    [SerializeField] private GameObject _target;
    private float _initTargetDistance;
    private float _bestTargetDistance;
    /// <summary>
    /// StepCount at the last pickup, or 0 at episode start; MoveAgent measures the no-pickup window
    /// from it.
    /// </summary>
    private int _lastSteps;

    // Reward Values
    [SerializeField] private float sparseReward = 1.1f;
    [SerializeField] private float denseReward = 0.01f;
    [SerializeField] private float stepPenalty = 0.00025f;

    [SerializeField] private int _minSteps = 300;

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        var continuousActionsOut = actionsOut.ContinuousActions;
        continuousActionsOut[0] = _movement.x;
        continuousActionsOut[1] = _movement.y;
    }

    // Observation
    public override void CollectObservations(VectorSensor sensor)
    {
        
        var localVelocity = transform.InverseTransformDirection(_rb.linearVelocity);
        agentPosition = new Vector2(transform.localPosition.x, transform.localPosition.z);
        agentVelocity = new Vector2(localVelocity.x / _maxSpeed, localVelocity.z / _maxSpeed);
        relativeTargetPosition = new Vector2(_relativeTargetPosition.x, _relativeTargetPosition.z);

        // 48 is also the largest coordinate magnitude PelletBehaviour gives a pellet, and 96 is
        // twice that, the widest gap between two such coordinates.
        sensor.AddObservation(agentPosition / 48f); // 2
        sensor.AddObservation(agentVelocity / 1.06f); // 2
        sensor.AddObservation(relativeTargetPosition / 96f); // 2
    }

    // Manage Episodes
    public override void Initialize()
    {
        _rb = GetComponent<Rigidbody>();
        _startingPosition = transform.position;
        // Needs a child named "GoalManager" under the parent. Pellets spawn under this same
        // parent, so the agent's and pellets' local positions share one frame.
        _env = transform.parent.gameObject;
        _goalManager = _env.transform.Find("GoalManager").gameObject.GetComponent<GoalManagerScript>();
    }

    public override void OnEpisodeBegin()
    {
        _shoot = false;
        _rb.linearVelocity = Vector3.zero;
        transform.position = _startingPosition;
        _lastSteps = 0;
        _targetsFound = 0;
        // This respawns pellets destroyed last episode and hides them all. GetClosestGoalTo then
        // activates only the nearest one, which becomes the target.
        _goalManager.ResetGoals();
        (_target, _currTargetDistance) = _goalManager.GetClosestGoalTo(gameObject);
        _relativeTargetPosition = _target.transform.localPosition - transform.localPosition;
        _initTargetDistance = _currTargetDistance;
        _bestTargetDistance = _currTargetDistance;
        
    }

    // Perform Actions and Receive Rewards
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        var continuousActions = actionBuffers.ContinuousActions;
        _movement = new Vector2(continuousActions[0], continuousActions[1]);
        if (_shoot) Shoot();

        MoveAgent();
    }

    public void MoveAgent()
    {
        // Normalizing gives the same force for any nonzero input, so only direction matters; a
        // zero input stays zero.
        var dirs = (new Vector3(_movement.x, 0, _movement.y)).normalized;
        _rb.AddForce(dirs * _speed);

        if (_rb.linearVelocity.magnitude > _maxSpeed)
            _rb.linearVelocity = _rb.linearVelocity.normalized * _maxSpeed;

        // Reward
        _relativeTargetPosition = _target.transform.localPosition - transform.localPosition;
        var currentTargetDistance = Vector3.Magnitude(_relativeTargetPosition);

        // 1.
        var simpleReward = _currTargetDistance - currentTargetDistance;
        if (simpleReward > 0) 
            AddReward(simpleReward * denseReward);

        // 2.
        var attenuation = 0.1f;
        // Term 2 grows as the agent nears the target: 0.01 at distance 0 and about 0.0037 at 10.
        var exponentialReward = Mathf.Exp(-currentTargetDistance * attenuation);
        AddReward(exponentialReward * denseReward);

        // 3.
        var initialDif = _bestTargetDistance - currentTargetDistance;
        if (initialDif > 0)
        {
            var v = initialDif / _initTargetDistance;
            var stepReward = v * denseReward;
            AddReward(stepReward);
            _bestTargetDistance = currentTargetDistance;
        }

        AddReward(-stepPenalty);

        _currTargetDistance = currentTargetDistance;

        // Steps since the last pickup: a pickup at step 500 with _minSteps 300 ends the episode at
        // step 800 unless another pellet is reached.
        _countSteps = StepCount - _lastSteps;

        if (_countSteps >= _minSteps)
            EndEpisode();
        
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Pellet"))
        {
            AddReward(sparseReward);
            
            // The pellet leaves the goal list before GetClosestGoalTo runs below, so it cannot be
            // picked again, even though Destroy takes effect later.
            _goalManager.OnGoalReached(collision.gameObject);
            _targetsFound++;
            
            if (_targetsFound == _goalManager._numGoals)
            {
                _targetsFound = 0;
                // A full clear earns the pellet reward plus twice that again, 3.3 in total with
                // the defaults.
                AddReward(2 * sparseReward);
                EndEpisode();
            }
            else
            {
                _lastSteps = StepCount;

                (_target, _currTargetDistance) = _goalManager.GetClosestGoalTo(gameObject);
                _initTargetDistance = _currTargetDistance;
                _bestTargetDistance = _currTargetDistance;
            }
        }
    }

    // Mapped to Behaviour in Unity
    private void OnMove(InputValue value)
    {
        _movement = value.Get<Vector2>();
    }

    private void OnAttack(InputValue value)
    {
        _shoot = value.isPressed;
    }

    private void Shoot()
    {
        Debug.Log("Shoot");
        _shoot = false;
    }
}
