// Stand-in for ML-Agents: an Agent stepped as the Academy steps one with Behavior Type "Heuristic Only".
using System.Collections.Generic;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    public abstract class Agent : MonoBehaviour
    {
        private float _reward;
        public int StepCount { get; private set; }
        public int CompletedEpisodes { get; private set; }
        public float LastEpisodeReward { get; private set; } // as the trainer records it

        public virtual void Initialize() { }
        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void OnActionReceived(ActionBuffers actions) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        public void AddReward(float increment) => _reward += increment;
        public float GetCumulativeReward() => _reward;

        public void EndEpisode()
        {
            CompletedEpisodes++;
            LastEpisodeReward = _reward;
            StepCount = 0;
            _reward = 0;
            OnEpisodeBegin();
        }

        public void LazyInitialize() { Initialize(); OnEpisodeBegin(); }

        /// <summary>
        /// Unlike ML-Agents, whose RequestDecision returns nothing and leaves the decision to the
        /// Academy's next step, this stub runs Heuristic and OnActionReceived at once and returns
        /// the observations.
        /// </summary>
        public List<float> RequestDecision()
        {
            var sensor = new VectorSensor();
            CollectObservations(sensor);
            var actions = new ActionBuffers { ContinuousActions = new float[2] };
            Heuristic(actions);
            StepCount++;
            OnActionReceived(actions);
            return sensor.Observations;
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionBuffers { public float[] ContinuousActions; }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        public readonly List<float> Observations = new List<float>();
        public void AddObservation(Vector2 observation) => Observations.AddRange(new[] { observation.x, observation.y });
    }
}
