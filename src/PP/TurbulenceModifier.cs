/*
 * Adds random jitter to node velocity every update. It draws a random vector from the cube
 * spanning −1 to 1 on each axis. That vector is scaled by the magnitude and delta time, then per
 * axis by a force vector rotated with the emitter. When attenuation is set, the jitter is also
 * divided by 1 plus distance times attenuation.
 */
namespace PP
{
    using UnityEngine;

    public class TurbulenceModifier : NodeModifier
    {
        public TurbulenceModifier(NodeModifierData data) : base(data)
        {

        }

        public override void OnRebirth(PPNode node)
        {
            // Cached for non-curve magnitudes; curves are read again on each update.
            node.TurbulenceMag = _data.TurbulenceMagnitude.GetValue(node.EmitterElapsedTime);
        }

        protected void ModifyNodeNoAttenuation(PPNode node, float deltaTime)
        {
            float random = _data.TurbulenceMagnitude.Type == DFloat.ETypes.Curve ? _data.TurbulenceMagnitude.GetValue(node) : node.TurbulenceMag;
            Vector3 newTurbulence = new Vector3();
            newTurbulence.x = Random.Range(-1f, 1f);
            newTurbulence.y = Random.Range(-1f, 1f);
            newTurbulence.z = Random.Range(-1f, 1f);
            newTurbulence *= random * deltaTime;
            // Vector3.Scale multiplies per axis, so a zero component in the rotated force removes
            // jitter on that axis.
            newTurbulence = Vector3.Scale(newTurbulence, node.Emitter.ClientRotAlways * _data.TurbulenceForce.GetValue(node.ElapsedTime, node));
            node.Velocity += newTurbulence;
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            // Attenuation at or near zero takes the path without the distance term.
            if (_data.TurbulenceAttenuation <= Mathf.Epsilon)
            {
                ModifyNodeNoAttenuation(node, deltaTime);
                return;
            }
            float random = _data.TurbulenceMagnitude.Type == DFloat.ETypes.Curve ? _data.TurbulenceMagnitude.GetValue(node) : node.TurbulenceMag;
            // Distance between the node's checked position and its ClientPos drives the falloff.
            float distance = (node.CheckedPos - node.ClientPos).magnitude;

            Vector3 newTurbulence = new Vector3();
            newTurbulence.x = Random.Range(-1f, 1f);
            newTurbulence.y = Random.Range(-1f, 1f);
            newTurbulence.z = Random.Range(-1f, 1f);
            // For example, with distance 4 and attenuation 0.5, the jitter is divided by 3.
            newTurbulence *= random*deltaTime/(1f+(distance*_data.TurbulenceAttenuation));
            newTurbulence = Vector3.Scale(newTurbulence, node.Emitter.ClientRotAlways * _data.TurbulenceForce.GetValue(node.ElapsedTime, node));
            node.Velocity += newTurbulence;
        }
    }
}
