/*
 * Checks the pellet-collecting agent end to end through Example's scene builder, stepping it with
 * input messages, RequestDecision and Physics.Simulate. The cases cover pellet placement at
 * episode start, the six observations, the speed cap and 300-step episode limit, one shot per
 * attack, pellet rewards with the final bonus, and that only Pellet-tagged objects count as goals.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// One class: the stand-in engine keeps its scene in static state, so these run one at a time.
public class AgentTests
{
    [Fact]
    public void EpisodeStartPlacesPelletsAndShowsTheClosest()
    {
        var agent = Example.BuildScene(3);
        var pellets = Example.Pellets(agent).OrderBy(p => Vector3.Distance(p.transform.localPosition, agent.transform.localPosition)).ToArray();
        // Only the pellet nearest the agent starts active; the others wait inactive under the
        // environment.
        Assert.Equal(new[] { true, false, false }, pellets.Select(p => p.activeSelf));
        Assert.True(pellets.Select(p => p.transform.localPosition).All(p => Math.Abs(p.x) is >= 0.5f and <= 48 && Math.Abs(p.z) is >= 0.5f and <= 48 && p.y == 1));
    }

    [Fact]
    public void ObservationsAreScaledPositionVelocityAndTargetOffset()
    {
        var agent = Example.BuildScene(1);
        var offset = Example.Pellets(agent)[0].transform.localPosition - agent.transform.localPosition;
        Physics.Simulate(0);
        agent.gameObject.SendMessage("OnMove", new InputValue(new Vector2(3, 4)));
        agent.RequestDecision();
        // The move (3, 4) applied by the first decision shows in the second as velocity 1.2 and
        // 1.6, scaled by 1/25 and 1/1.06; no physics step runs between the decisions, so the
        // position entries stay 0.
        var expected = new[] { 0, 0, 1.2f / 25 / 1.06f, 1.6f / 25 / 1.06f, offset.x / 96, offset.z / 96 };
        Assert.Equal(expected, agent.RequestDecision(), (a, b) => Math.Abs(a - b) < 1e-5f);
    }

    [Fact]
    public void HeldMoveStopsAtMaxSpeedAndThreeHundredStepsEndTheEpisode()
    {
        var agent = Example.BuildScene(1);
        agent.gameObject.SendMessage("OnMove", new InputValue(new Vector2(1, 0)));
        for (var i = 0; i < 299; i++) agent.RequestDecision();
        Assert.Equal((25f, 0, 299), (agent.GetComponent<Rigidbody>().linearVelocity.x, agent.CompletedEpisodes, agent.StepCount));
        // The single OnMove stays in force, and the 300th decision ends the episode, where
        // EndEpisode resets StepCount to 0.
        agent.RequestDecision();
        Assert.Equal((1, 0), (agent.CompletedEpisodes, agent.StepCount));
    }

    [Fact]
    public void AttackShootsOnce()
    {
        var agent = Example.BuildScene(1);
        var log = new StringWriter();
        Console.SetOut(log);
        agent.gameObject.SendMessage("OnAttack", new InputValue(true));
        agent.RequestDecision();
        agent.RequestDecision();
        // Console output is redirected, so this asserts that one attack press printed Shoot
        // exactly once over two decisions.
        Assert.Equal("Shoot" + Environment.NewLine, log.ToString());
    }

    [Fact]
    public void EachPelletFoundIsRewardedAndTheLastEndsTheEpisodeWithTheBonus()
    {
        var agent = Example.BuildScene(3);
        var (observations, before) = (agent.RequestDecision(), 0f);
        // Each pass steps until one more pellet is gone; the episode-count guard stops it if the
        // step limit ends the episode first.
        for (var left = 2; left > 0; left--, before = agent.GetCumulativeReward())
        {
            while (Example.Pellets(agent).Length > left && agent.CompletedEpisodes == 0) observations = Example.Step(agent, observations);
            Assert.True(agent.GetCumulativeReward() - before >= 1.1f);
        }
        while (agent.CompletedEpisodes == 0) observations = Example.Step(agent, observations);
        // The last pellet must add at least 3.3, and the new episode must have restored three
        // pellets.
        Assert.True(agent.LastEpisodeReward - before >= 3.3f && Example.Pellets(agent).Length == 3);
    }

    [Fact]
    public void OnlyPelletsCountAsGoalsAndPelletsTouchingMoveApart()
    {
        var agent = Example.BuildScene(2);
        var rock = new GameObject("Rock");
        Assert.False(agent.transform.parent.Find("GoalManager").GetComponent<GoalManagerScript>().OnGoalReached(rock));
        agent.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = rock });
        Assert.Equal(0, agent.GetCumulativeReward());

        var pellets = Example.Pellets(agent);
        // Two pellets at one point are 0 apart, under the stub's collision distance of 1.
        foreach (var p in pellets) { p.transform.localPosition = new Vector3(20, 1, 20); p.SetActive(true); }
        Physics.Simulate(0.02f);
        Assert.True(pellets.All(p => p.transform.localPosition.x != 20));
    }
}
