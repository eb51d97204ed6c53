/*
 * Steers nodes with gravity that is set up once per rebirth and applied on every update. OnRebirth
 * samples a magnitude and a direction. When a texture or skinned mesh is assigned, it also fixes a
 * target point on the node. ModifyNode waits until the node's elapsed time reaches GravityDelay.
 * Planar gravity then pushes along a direction that turns with the emitter. The Spherical, Texture
 * and SkinnedMesh types pull toward a goal point, changing velocity or position according to
 * GravityMode. A curve magnitude is re-evaluated each frame, while any other magnitude type uses
 * the value cached at rebirth.
 */
namespace PP
{
    using UnityEngine;

    public class GravityModifier : NodeModifier
    {
        public GravityModifier(NodeModifierData data) : base(data)
        {

        }

        public override void OnRebirth(PPNode node)
        {
            // Sampled at the emitter's elapsed time, so nodes born at different moments of the
            // emission can get different strengths; non-curve magnitudes keep this value for the
            // node's whole life.
            node.GravityMag = _data.GravityMagnitude.GetValue(node.EmitterElapsedTime);
            node.GravityDir = _data.GravityPlanarDir.GetValue(node.EmitterElapsedTime, node);

            // A texture point is chosen whenever a texture is assigned, even if GravityType is not
            // Texture.
            if (_data.GravityTexture != null)
            {
                if (_data.GravityUniformly)
                {
                    // Passing the node's Index ties the point to that node; the other branch uses
                    // the overload without an index.
                    node.GravityTexturePoint = _data.GravityTexture.GetEmitPos(node.Index);
                }
                else
                {
                    node.GravityTexturePoint = _data.GravityTexture.GetEmitPos();
                }

                node.GravityTextureActiveted = true;
            }

            if (_data.GravitySkinnedMesh != null && _data.GravityType == NodeModifierData.EGravityType.SkinnedMesh)
            {
                // Random.Range on ints excludes the upper bound, so a triangle is picked from
                // _curTriangleIndex to the last one. The start then moves back by
                // GravityRandomSmooth on each birth and wraps to the last index when negative. For
                // example, with 100 triangles, index 99 and smooth 10, the next birth picks from
                // 89 to 99.
                Vector3 point = node.Emitter._triangles[Random.Range(node.Emitter._curTriangleIndex, node.Emitter._triangles.Count)].GetPoint();
                node.Emitter._curTriangleIndex -= _data.GravityRandomSmooth;
                if (node.Emitter._curTriangleIndex < 0)
                {
                    node.Emitter._curTriangleIndex = node.Emitter._triangles.Count - 1;
                }
                // Only the mesh transform's position and rotation are applied to the local point,
                // not its scale. The point is captured once, so it does not follow later mesh
                // movement.
                node.GravityMeshPoint = _data.GravitySkinnedMesh.transform.position + _data.GravitySkinnedMesh.transform.rotation * point;
                node.GravityMeshActiveted = true;
            }
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            // No gravity is applied before the delay has passed.
            if (node.ElapsedTime < _data.GravityDelay)
            {
                return;
            }

            if (_data.GravityType == NodeModifierData.EGravityType.Planar)
            {
                Vector3 dir = node.GravityDir;
                // The curve runs from the moment gravity starts. For example, with a delay of 0.5
                // and an elapsed time of 0.8, the curve is read at 0.3.
                float mag = _data.GravityMagnitude.Type == DFloat.ETypes.Curve ? _data.GravityMagnitude.GetValue(node.ElapsedTime - _data.GravityDelay, node) : node.GravityMag;

                // Normalizing leaves strength entirely to mag, and the rotation makes the
                // direction follow the emitter.
                Vector3 force = node.Emitter.ClientRotAlways * dir.normalized;

                // Planar gravity always acts on velocity and ignores GravityMode.
                node.Velocity += force * mag  * deltaTime;
            }
            else if (_data.GravityType == NodeModifierData.EGravityType.Spherical)
            {
                if (_data.GravityGoal == null)
                {
                    return;
                }

                // The normalized direction gives the same pull at any distance; a node exactly at
                // the goal gets a zero vector and no pull.
                Vector3 dir = _data.GravityGoal.position - node.CheckedPos;
                float mag = _data.GravityMagnitude.Type == DFloat.ETypes.Curve ? _data.GravityMagnitude.GetValue(node.ElapsedTime - _data.GravityDelay, node) : node.GravityMag;

                if (_data.GravityMode == NodeModifierData.EForceMode.ApplyToVelocity)
                {
                    node.Velocity += dir.normalized * mag * deltaTime;
                }
                else
                {
                    // Moves the node directly, bypassing velocity, so the pull does not accumulate
                    // as speed.
                    node.Position += dir.normalized * mag * deltaTime;
                }
            }
            else if (_data.GravityType == NodeModifierData.EGravityType.Texture)
            {
                if (_data.GravityTexture == null)
                {
                    return;
                }

                // Targets the point fixed at rebirth, not a point sampled again each frame.
                Vector3 dir = node.GravityTexturePoint - node.CheckedPos;
                float mag = _data.GravityMagnitude.Type == DFloat.ETypes.Curve ? _data.GravityMagnitude.GetValue(node.ElapsedTime - _data.GravityDelay, node) : node.GravityMag;

                if (_data.GravityMode == NodeModifierData.EForceMode.ApplyToVelocity)
                {
                    node.Velocity += dir.normalized * mag * deltaTime;
                }
                else
                {
                    node.Position += dir.normalized * mag * deltaTime;
                }
            }
            else if (_data.GravityType == NodeModifierData.EGravityType.SkinnedMesh)
            {
                if (_data.GravitySkinnedMesh == null)
                {
                    return;
                }

                // The target is the world point captured at rebirth.
                Vector3 dir = node.GravityMeshPoint - node.CheckedPos;
                float mag = _data.GravityMagnitude.Type == DFloat.ETypes.Curve ? _data.GravityMagnitude.GetValue(node.ElapsedTime - _data.GravityDelay, node) : node.GravityMag;

                if (_data.GravityMode == NodeModifierData.EForceMode.ApplyToVelocity)
                {
                    node.Velocity += dir.normalized * mag * deltaTime;
                }
                else
                {
                    node.Position += dir.normalized * mag * deltaTime;
                }
            }
        }
    }
}
