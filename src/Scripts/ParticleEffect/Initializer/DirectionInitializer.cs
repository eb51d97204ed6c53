/*
 * Chooses each new node's initial direction by mode. Cone tilts up by ConeAngle and spins randomly
 * around the cone axis. Arc yaws forward randomly within ±ArcAngle/2. Planar takes a fixed vector.
 * Sphere points outward from the emitter, and Tangent takes a cross product with a normal. The
 * result is then rotated by the emitter rotation into OriDirection, and a speed is sampled.
 */
using UnityEngine;

namespace PP
{
    public class DirectionInitializer : NodeInitializer
    {
        public DirectionInitializer(NodeInitializerData data) : base(data)
        {
        }

        public override void InitNode(PPNode node)
        {
            var type = _data.DType;
            if (type == NodeInitializerData.EDirectionType.Cone)
            {
                // Tilts up by ConeAngle around Z, spins it by a random integer yaw from 0 to 359,
                // then turns the whole cone so its axis matches ConeDirection.
                var fromAngles = Quaternion.Euler(0, 0, _data.ConeAngle.GetValue(node.EmitterElapsedTime));
                var dirAngles = Quaternion.Euler(0, Random.Range(0, 360), 0);
                var dirByAngles = Quaternion.FromToRotation(Vector3.up, _data.ConeDirection.GetValue(node.EmitterElapsedTime));
                node.Direction = dirByAngles * dirAngles * fromAngles * Vector3.up;
            }
            else if (type == NodeInitializerData.EDirectionType.Arc)
            {
                // With ArcAngle 90 the yaw falls between -45 and 45 degrees around forward, before
                // forward is turned to ArcDir.
                var fromAngles = Quaternion.Euler(0, Random.Range(-_data.ArcAngle.GetValue(node.EmitterElapsedTime) / 2f, _data.ArcAngle.GetValue(node.EmitterElapsedTime) / 2f), 0);
                var valueWithAngles = Quaternion.FromToRotation(Vector3.forward, _data.ArcDir.GetValue(node.EmitterElapsedTime));
                node.Direction = valueWithAngles * fromAngles * Vector3.forward;
            }
            else if (type == NodeInitializerData.EDirectionType.Planar)
            {
                node.Direction = _data.PlanarDir.GetValue(node.EmitterElapsedTime);
            }
            else if (type == NodeInitializerData.EDirectionType.Sphere)
            {
                var result = Vector3.up;
                // In World space the emitter position is subtracted to get an offset from the
                // emitter; in local space Position already is that offset.
                if (node.Layer.SimulationSpace == PPLayer.ESimulationSpace.World)
                { result = node.Position - node.ClientPos; }
                else
                { result = node.Position; }

                // A node exactly at the emitter has no outward direction, so a random vector in
                // the unit cube is used instead.
                if (result == Vector3.zero) result = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                node.Direction = result;
            }
            else if (type == NodeInitializerData.EDirectionType.Tangent)
            {
                var posDelta = Vector3.up;
                if (node.Layer.SimulationSpace == PPLayer.ESimulationSpace.World)
                { posDelta = node.Position - node.ClientPos; }
                else
                { posDelta = node.Position; }

                if (posDelta == Vector3.zero) posDelta = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                var normal = _data.TangentNormal.GetValue(node.EmitterElapsedTime);
                // The cross product lies perpendicular to both the offset and the normal. If they
                // are parallel it is zero, and normalized stays zero.
                var val = Vector3.Cross(posDelta, normal);
                node.Direction = val.normalized;
            }
            node.DirInheritRotation = _data.DirInheritRotation;
            // Direction stays in emitter-local terms, while OriDirection holds it rotated by the
            // emitter's current rotation.
            node.OriDirection = node.Emitter.ClientRotAlways * node.Direction;
            node.DirectionSpeed = _data.DirectionSpeed.GetValue(node.Emitter.ElapsedTime);
        }
    }
}
