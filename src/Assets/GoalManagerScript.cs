/*
 * Owns the environment's pellets. It keeps up to _numGoals of them in a list and repositions and
 * hides them on reset. It reveals the one nearest a given object as the target and removes and
 * destroys pellets once they are reached.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoalManagerScript : MonoBehaviour
{
    [SerializeField] private GameObject _goalPrefab;
    private List<GameObject> _goals = new List<GameObject>();
    [SerializeField] public int _numGoals;

    private void Start()
    {
        transform.localPosition = Vector3.zero;
        ResetGoals();
    }

    public void ResetGoals()
    {
        // This only tops up pellets destroyed by OnGoalReached; any surplus above _numGoals is
        // kept.
        if (_goals.Count < _numGoals)
        {
            var cnt = _numGoals - _goals.Count;
            for (int i = 0; i < cnt; i++)
            {
                var pellet = Instantiate(_goalPrefab, transform.parent);
                _goals.Add(pellet);
            }
        }
        
        foreach (var pellet in _goals)
        {
            pellet.GetComponent<PelletBehaviour>().SetPosition();
        }
        
        foreach (var pellet in _goals)
        {
            pellet.SetActive(false);
        }
    }

    public (GameObject, float) GetClosestGoalTo(GameObject agent)
    {
        // Picks the first strictly nearest pellet. The list must hold at least one pellet, since
        // closestGoal is used below.
        float dist = Mathf.Infinity;
        GameObject closestGoal = null;
        
        foreach (var goal in _goals)
        {
            var currDist = Vector3.Distance(goal.transform.localPosition, agent.transform.localPosition);
            if (currDist < dist)
            {
                closestGoal = goal;
                dist = currDist;
            }
        }
        
        // Activation makes the chosen pellet visible and collidable, while the rest stay hidden
        // after ResetGoals.
        closestGoal.SetActive(true);
        return (closestGoal, dist);
    }

    public bool OnGoalReached(GameObject goal)
    {
        if (_goals.Contains(goal))
        {
            _goals.Remove(goal);
            Destroy(goal);
            return true;
        }

        return false;
    }
}
