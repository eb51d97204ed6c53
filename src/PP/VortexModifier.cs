/*
 * Swirls nodes around an axis through the emitter's ClientPos. At rebirth a node gets an axis,
 * either VortexDir or a random one perpendicular to its offset, turned by the emitter's rotation.
 * It also gets a magnitude and its initial distance from that axis. Each update pushes the node
 * along the tangent formed from the axis and its in-plane offset, weakened by distance when
 * attenuation is set. The push goes into velocity or position, and FixTrack keeps the node on its
 * original radius.
 */
namespace PP
{
    using UnityEngine;

    public class VortexModifier : NodeModifier
    {
        public VortexModifier(NodeModifierData data) : base(data)
        {

        }

        public override void OnRebirth(PPNode node)
        {
            Vector3 planarPos = node.CheckedPos - node.Emitter.ClientPos;
            if (_data.VortexRandomDir)
            {
                Vector3 randDir = Vector3.zero;
                randDir.x = Random.Range(-1f, 1f);
                randDir.y = Random.Range(-1f, 1f);
                randDir.z = Random.Range(-1f, 1f);
                // The cross product is perpendicular to the node's offset, so the offset lies in
                // the plane the node swirls in.
                node.VortexDir = Vector3.Cross(planarPos, randDir);
            }
            else
            {
                node.VortexDir = _data.VortexDir;
            }

            node.VortexDir = node.Emitter.ClientRotAlways * node.VortexDir;
            node.VortexMag = _data.VortexMagnitude.GetValue(node.EmitterElapsedTime, node);
            // Removing the part of the offset along the axis leaves the distance from the axis,
            // which FixTrack later restores.
            node.VortexOriginalRadius = (planarPos - Vector3.Project(planarPos, node.VortexDir)).magnitude;
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            Vector3 planarPos = node.CheckedPos - node.Emitter.ClientPos;
            float planarPosSqrMag = planarPos.sqrMagnitude;
            // A node at the centre has no meaningful tangent and is skipped.
            if (planarPosSqrMag < 0.000001f)
            {
                return;
            }

            float random = _data.VortexMagnitude.Type == DFloat.ETypes.Curve ? _data.VortexMagnitude.GetValue(node) : node.VortexMag;

            float a = Vector3.Dot(node.VortexDir, planarPos);
            // Dot times VortexDir is the projection onto the axis for a unit-length VortexDir;
            // subtracting it leaves the in-plane offset.
            planarPos -= a * node.VortexDir;

            Vector3 force = Vector3.zero;
            // An offset lying on the axis yields no force.
            if (planarPos == Vector3.zero)
            {
                force = planarPos;
            }
            else
            {
                // Axis cross radial offset points along the circle; normalizing leaves strength to
                // the magnitude.
                Vector3 normal = Vector3.Cross(node.VortexDir, planarPos);
                force = normal.normalized;
            }

            if (_data.VortexAttenuation < 0.0001f)
            {
                force = force * random * deltaTime;
            }
            else
            {
                // The divisor is the full distance to ClientPos raised to the attenuation. For
                // example, at distance 2, attenuation 1 halves the force and attenuation 2
                // quarters it.
                force = force * random * deltaTime / Mathf.Pow(Mathf.Sqrt(planarPosSqrMag), _data.VortexAttenuation);
            }

            //Apply Force
            if (_data.VortexMode == NodeModifierData.EForceMode.ApplyToVelocity)
            {
                node.Velocity += force;
            }
            else
            {
                // Without FixTrack the node simply moves by the force and may drift off its
                // circle.
                if (!_data.FixTrack)
                {
                    node.Position += force;
                }
                else
                {

                    //Rebuild Adjusted Position Direction
                    Vector3 temp = node.CheckedPos + force - node.Emitter.ClientPos;
                    // Splits the next offset into the part along the push and the part across it,
                    // then rebuilds the node at VortexOriginalRadius.
                    Vector3 temp2 = Vector3.Project(temp, force);
                    Vector3 temp3 = temp - temp2;

                    if (node.Layer.SimulationSpace == PPLayer.ESimulationSpace.Local)
                    {
                        // Local simulation keeps positions relative to the emitter, so no
                        // ClientPos is added. The second line rescales the result to exactly the
                        // original radius.
                        node.Position = temp3.normalized * node.VortexOriginalRadius + temp2;
                        node.Position = node.Position.normalized * node.VortexOriginalRadius;

                    }
                    else
                    {
                        // World simulation works relative to the node's ClientPos and then
                        // rescales the offset to the original radius.
                        node.Position = node.ClientPos + temp3.normalized * node.VortexOriginalRadius + temp2;
                        Vector3 norTemp = node.Position - node.ClientPos;
                        node.Position = norTemp.normalized * node.VortexOriginalRadius + node.ClientPos;
                    }


                }
            }

        }
    }
}
