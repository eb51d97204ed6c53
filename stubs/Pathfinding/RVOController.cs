// Stand-in for Pathfinding.RVO.RVOController (A* Pathfinding Project, asset-store plugin): the unit's movement agent.
// Movement is in the XZ plane: CalculateMovementDelta returns the step toward the SetTarget point at its speed (never past it)
// or the velocity given to Move times dt; zero while locked or disabled. No avoidance between agents.
using UnityEngine;

namespace Pathfinding.RVO
{
    public class RVOController : MonoBehaviour
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float center = 1f;
        public float agentTimeHorizon = 2f;
        public float obstacleTimeHorizon = 2f;
        public float priority = 0.5f;
        public bool locked;

        bool _hasTarget;
        Vector3 _target;
        float _speed;
        Vector3 _desiredVelocity;

        // The agent's velocity during the last CalculateMovementDelta.
        public Vector3 velocity { get; private set; }

        public void Move(Vector3 vel)
        {
            _hasTarget = false;
            _desiredVelocity = new Vector3(vel.x, 0f, vel.z);
        }

        public void SetTarget(Vector3 pos, float speed, float maxSpeed)
        {
            _hasTarget = true;
            _target = pos;
            _speed = Mathf.Min(speed, maxSpeed);
        }

        public void Teleport(Vector3 pos)
        {
            transform.position = pos;
            _hasTarget = false;
            _desiredVelocity = Vector3.zero;
            velocity = Vector3.zero;
        }

        public Vector3 CalculateMovementDelta(float deltaTime)
        {
            Vector3 delta = Vector3.zero;
            if (!locked && enabled && deltaTime > 0f)
            {
                if (_hasTarget)
                {
                    Vector3 position = transform.position;
                    Vector3 toTarget = new Vector3(_target.x - position.x, 0f, _target.z - position.z);
                    float dist = toTarget.magnitude;
                    float step = Mathf.Max(0f, _speed) * deltaTime;
                    delta = dist <= step ? toTarget : toTarget * (step / dist);
                }
                else
                {
                    delta = _desiredVelocity * deltaTime;
                }
            }
            velocity = deltaTime > 0f ? delta / deltaTime : Vector3.zero;
            return delta;
        }
    }
}
