/*
 * Moves a node by a velocity that shrinks by a fixed resistance each step, and reports when it has
 * stopped or reversed.
 */
using UnityEngine;

namespace PP
{
    public class BounceModifier
    {
        protected Vector3 _bounceVelocity;
        protected float _resistance;
        protected Vector3 _oriBounceVelocity;

        public BounceModifier(Vector3 vel, float resis)
        {
            _bounceVelocity = vel;
            _resistance = resis;
            _oriBounceVelocity = _bounceVelocity;
        }

        public bool DoBounce(PPNode node, float deltaTime)
        {
            _bounceVelocity -= _bounceVelocity.normalized * _resistance * deltaTime;

            // Velocity (0,10,0) with resistance 20 and delta 0.25 drops to 5, so the node moves
            // 1.25 and false is returned. The next step reaches 0, the dot product is 0, and true
            // is returned. A zero starting velocity returns true at once.
            if (Vector3.Dot(_bounceVelocity, _oriBounceVelocity) <= 0) return true;

            node.Position += _bounceVelocity * deltaTime;
            return false;

        }
    }
}
