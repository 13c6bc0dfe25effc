// The host's part, Unity's and ML-Agents': builds the scene of src/Assets and plays it in Heuristic mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Example
{
    /// <summary>
    /// Puts the GoalManager and Agent under one Environment root but leaves the Pellet template
    /// outside it, so Pellets never counts the template; numGoals is set before the first Start.
    /// </summary>
    public static DefaultAgent BuildScene(int numGoals)
    {
        var env = new GameObject("Environment").transform;
        var prefab = new GameObject("Pellet") { tag = "Pellet" };
        prefab.AddComponent<PelletBehaviour>();
        prefab.AddComponent<Rigidbody>();
        var manager = new GameObject("GoalManager");
        manager.transform.parent = env;
        var goals = manager.AddComponent<GoalManagerScript>();
        // _goalPrefab is not public, hence reflection; a rename makes GetField return null and
        // SetValue throw.
        typeof(GoalManagerScript).GetField("_goalPrefab", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(goals, prefab);
        goals._numGoals = numGoals;
        var body = new GameObject("Agent");
        body.transform.parent = env;
        body.transform.localPosition = new Vector3(0, 1, 0);
        body.AddComponent<Rigidbody>();
        var agent = body.AddComponent<DefaultAgent>();
        Physics.Simulate(0); // the first frame starts the scripts
        // Comes after the Start messages, so Initialize and OnEpisodeBegin run on objects that
        // have already started.
        agent.LazyInitialize();
        return agent;
    }

    /// <summary>
    /// Inactive pellets are included; a pellet leaves the list only when its parent changes.
    /// </summary>
    public static GameObject[] Pellets(DefaultAgent agent) =>
        agent.transform.parent.Cast<Transform>().Select(t => t.gameObject).Where(g => g.CompareTag("Pellet")).ToArray();

    // One step as a player plays it: Move toward the target that the observations show, less the drift.
    public static List<float> Step(DefaultAgent agent, List<float> observations)
    {
        // Indices 4 and 5 hold the target offset and 2 and 3 the velocity term. For example,
        // offset (0.5, 0) and velocity term (0.2, 0) give move (1 - 0.212, 0) = (0.788, 0).
        var move = new Vector3(observations[4], 0, observations[5]).normalized - new Vector3(observations[2], 0, observations[3]) * 1.06f;
        agent.gameObject.SendMessage("OnMove", new InputValue(new Vector2(move.x, move.z)));
        // The returned observations are taken before this step's action and before the physics
        // step below.
        var next = agent.RequestDecision();
        Physics.Simulate(0.02f);
        return next;
    }

    public static void Main(string[] args)
    {
        var agent = BuildScene(args.Length > 0 ? int.Parse(args[0]) : 3);
        var episodes = args.Length > 1 ? int.Parse(args[1]) : 2;
        agent.gameObject.SendMessage("OnAttack", new InputValue(true));
        // All zeros make the first move zero, because normalized gives zero for a zero vector.
        var observations = new List<float>(new float[6]);
        while (agent.CompletedEpisodes < episodes)
        {
            var (episode, step, left) = (agent.CompletedEpisodes, agent.StepCount + 1, Pellets(agent).Length);
            observations = Step(agent, observations);
            // If both happen in one step, the episode message wins; LastEpisodeReward is read then
            // because EndEpisode clears the cumulative reward.
            var ended = agent.CompletedEpisodes > episode;
            if (ended || Pellets(agent).Length < left)
                Console.WriteLine($"{(ended ? "episode ended" : "pellet collected")}: episode {episode + 1}, step {step}, pellets left " +
                    $"{Pellets(agent).Length}, reward {(ended ? agent.LastEpisodeReward : agent.GetCumulativeReward()):F3}, observations {string.Join(" ", observations)}");
        }
    }
}
