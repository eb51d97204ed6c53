using UnityEngine;

namespace PP
{
    public class DragModifier : NodeModifier
    {
        public DragModifier(NodeModifierData data) : base(data)
        {

        }

        public override void OnRebirth(PPNode node)
        {
            node.DragMagnitude = _data.DragMagnitude.GetValue(node.EmitterElapsedTime, node);
        }

        /// <summary>
        /// Update when there is no attenuation and no direction.
        /// </summary>
        protected void UpdateNoAttenuationNoDir(PPNode node, float deltaTime)
        {
            //Magnitude of drag (to make it simple). 
            var dragMagnitude = _data.DragMagnitude.Type != DFloat.ETypes.Curve ? node.DragMagnitude : _data.DragMagnitude.GetValue(node);
            //Apply drag in all directions, to diminish the speed of particle
            var deltaDrag = dragMagnitude * deltaTime;
            if (deltaDrag < 1f)
            {
                node.Velocity *= (1f - deltaDrag);
            }
            else
            {
                node.Velocity = Vector3.zero;
            }
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            if (!(_data.DragInDirection) && _data.DragAttenuation < Mathf.Epsilon)
            {
                UpdateNoAttenuationNoDir(node, deltaTime);
                return;
            }

            Vector3 unitDragDirection = Vector3.one;
            if (_data.DragInDirection && _data.DragDirection != Vector3.zero)
            {
                //normalize drag direction vector
                unitDragDirection = node.Emitter.ClientRotAlways * _data.DragDirection;
                unitDragDirection.Normalize();
            }

            float distance;
            Vector3 distanceVector;

            distanceVector = node.CheckedPos - node.Emitter.ClientPos;
            distance = distanceVector.magnitude;

            float cosTheta = 1f; //angle between node velocity & drag direction
            Vector3 unitParticleVelocity;

            if (_data.DragInDirection)
            {
                //normalize node speed vector
                unitParticleVelocity = node.Velocity;
                unitParticleVelocity.Normalize();

                //dot product
                cosTheta = Vector3.Dot(unitParticleVelocity, unitDragDirection);
            }

            //Magnitude of drag (to make it simple). 
            var dragMagnitude =  _data.DragMagnitude.Type != DFloat.ETypes.Curve ? node.DragMagnitude : _data.DragMagnitude.GetValue(node);
            var dragDelta = dragMagnitude * deltaTime * cosTheta / (1 + distance * _data.DragAttenuation);

            if (dragDelta < 1f)
            {
                node.Velocity -= dragDelta * node.Velocity;
            }
            else
            {
                node.Velocity = Vector3.zero;
            }
        }
    }
}
