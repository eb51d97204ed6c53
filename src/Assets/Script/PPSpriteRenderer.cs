/*
 * Renders each particle as one quad of four vertices and six indices in a shared mesh segment.
 * SetSizeXZ builds a width-by-height rectangle in the XZ plane and shifts it so the chosen pivot
 * sits at the origin. Each update scales it by the node, orients it by one of three modes chosen
 * by SpriteType, and writes the corners through ApplyToSegment. The corner order (top-left,
 * bottom-left, bottom-right, top-right) is shared by the index, UV and color writers. Initialize
 * reserves the segment and must run before the other members.
 */
using UnityEngine;
using PP;

namespace PP
{
    public class PPSpriteRenderer : PPRenderer
    {
        protected Matrix4x4 _localMat;
        /// <summary>
        /// Reused on each billboard update to place the quad at the node with the camera-facing
        /// rotation.
        /// </summary>
        protected Matrix4x4 _worldMat;

        /// <summary>
        /// Unscaled size and corner positions from SetSizeXZ, with the pivot offset already
        /// applied. Per-frame code copies and scales these values but never changes them.
        /// </summary>
        protected float _height;
        protected float _width;

        protected Vector3 _v1 = Vector3.zero;
        protected Vector3 _v2 = Vector3.zero;
        protected Vector3 _v3 = Vector3.zero;
        protected Vector3 _v4 = Vector3.zero;

        /// <summary>
        /// Local direction from the pivot into the sprite, chosen in _DoPivotAndScale. It is used
        /// to turn the sprite toward the node's travel direction.
        /// </summary>
        protected Vector3 _dir = Vector3.zero;

        public PPSpriteRenderer(PPRendererData data) : base(data)
        {
        }

        public override void Initialize(PPNode node)
        {
            base.Initialize(node);
            // Reserves one quad: 4 vertices and 6 indices.
            _vertSegment = node.ParticleMesh.GetVertices(4, 6);
            // Width and height are curve values sampled at the emitter's current elapsed time, so
            // each particle keeps the size that applied when it was born.
            SetSizeXZ(node.Layer.RendererData.SpriteWidth.GetValue(node.EmitterElapsedTime, node), node.Layer.RendererData.SpriteHeight.GetValue(node.EmitterElapsedTime, node), _data.SpritePivot);
            InitSegment();
        }

        public override void OnRebirth()
        {
            base.OnRebirth();
            // Recomputes the corners because a reborn particle samples the size curves again.
            SetSizeXZ(_node.Layer.RendererData.SpriteWidth.GetValue(_node.EmitterElapsedTime, _node), _node.Layer.RendererData.SpriteHeight.GetValue(_node.EmitterElapsedTime, _node), _data.SpritePivot);
        }

        /// <summary>
        /// Maps the UV rectangle onto the corner order, so top-left gets the top of the cell. For
        /// example, start (0.5,0) and dm (0.5,0.5) give (0.5,0.5), (0.5,0), (1,0) and (1,0.5).
        /// </summary>
        public override void SetUV(Vector2 start, Vector2 dm)
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertStart = _vertSegment.VertStart;
            mesh.UVs[vertStart] = new Vector2(start.x, start.y + dm.y);
            mesh.UVs[vertStart + 1] = start;
            mesh.UVs[vertStart + 2] = new Vector2(start.x + dm.x, start.y);
            mesh.UVs[vertStart + 3] = start + dm;
            mesh.UVChanged = true;
        }

        public override void SetColor(Color color)
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertStart = _vertSegment.VertStart;
            mesh.Colors[vertStart] = color;
            mesh.Colors[vertStart + 1] = color;
            mesh.Colors[vertStart + 2] = color;
            mesh.Colors[vertStart + 3] = color;
            mesh.ColorChanged = true;
        }

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            // BillboardSelf and XZ both start from the pivot-and-scale step. Any other sprite type
            // uses the plain camera billboard.
            if (_node.Layer.RendererData.SpriteType == PPRendererData.ESpriteType.BillboardSelf)
            {
                UpdateBillboardSelf();
            }
            else if (_node.Layer.RendererData.SpriteType == PPRendererData.ESpriteType.XZ)
            {
                UpdateSpriteXZ();
            }
            else
            {
                UpdateBillboard();
            }

        }

        /// <summary>
        /// Collapses all four corners to the origin, so the quad's triangles have no area and
        /// nothing is drawn.
        /// </summary>
        public override void OnDead()
        {
            ResetSegment();
        }

        /// <summary>
        /// Corners start centered on the origin, from v1 (-w/2,0,h/2) at top-left around to v4
        /// (w/2,0,h/2). The pivot offset moves the named corner or edge midpoint to the origin. For
        /// example, TopLeft adds v3 = (w/2,0,-h/2), making v1 (0,0,0) and v3 (w,0,-h). Center has
        /// no branch, so its offset stays zero.
        /// </summary>
        protected void SetSizeXZ(float width, float height, PPRendererData.EPivot pivot)
        {
            _height = height;
            _width = width;

            _v1.x = -width / 2;
            _v1.y = 0;
            _v1.z = height / 2;

            _v2.x = -width / 2;
            _v2.y = 0;
            _v2.z = -height / 2;

            _v3.x = width / 2;
            _v3.y = 0;
            _v3.z = -height / 2;

            _v4.x = width / 2;
            _v4.y = 0;
            _v4.z = height / 2;

            Vector3 offsetXZ = Vector3.zero;
            if (pivot == PPRendererData.EPivot.TopLeft)
            {
                offsetXZ = _v3;
            }
            else if (pivot == PPRendererData.EPivot.BottomLeft)
            {
                offsetXZ = _v4;
            }
            else if (pivot == PPRendererData.EPivot.BottomRight)
            {
                offsetXZ = _v1;
            }
            else if (pivot == PPRendererData.EPivot.TopRight)
            {
                offsetXZ = _v2;
            }
            else if (pivot == PPRendererData.EPivot.BottomCenter)
            {
                offsetXZ = new Vector3(0, 0, height / 2);
            }
            else if (pivot == PPRendererData.EPivot.TopCenter)
            {
                offsetXZ = new Vector3(0, 0, -height / 2);
            }
            else if (pivot == PPRendererData.EPivot.LeftCenter)
            {
                offsetXZ = new Vector3(width / 2, 0, 0);
            }
            else if (pivot == PPRendererData.EPivot.RightCenter)
            {
                offsetXZ = new Vector3(-width / 2, 0, 0);
            }
            else if (pivot == PPRendererData.EPivot.Custom)
            {
                // The custom pivot is a fraction of the size; (0.5, 0.5) shifts the quad by half
                // its width and half its height.
                offsetXZ = new Vector3(width * _data.CustomPivot.x, 0, height * _data.CustomPivot.y);
            }

            _v1 += offsetXZ;
            _v2 += offsetXZ;
            _v3 += offsetXZ;
            _v4 += offsetXZ;
        }

        /// <summary>
        /// vert1 - leftTop
        /// vert2 - leftBottom
        /// vert3 - rightBottom
        /// vert4 - rightTop
        ///  v1 ---- v4
        ///  |       |
        ///  |       |
        ///  v2 ---- v3
        /// </summary>
        protected void InitSegment()
        {
            PPMesh mesh = _vertSegment.Pool;
            int indexStart = _vertSegment.IndexStart;
            int vertStart = _vertSegment.VertStart;
            // Triangles (v1,v4,v2) and (v4,v3,v2) cover the quad.
            mesh.Indices[indexStart] = vertStart;
            mesh.Indices[indexStart + 1] = vertStart + 3;
            mesh.Indices[indexStart + 2] = vertStart + 1;
            mesh.Indices[indexStart + 3] = vertStart + 3;
            mesh.Indices[indexStart + 4] = vertStart + 2;
            mesh.Indices[indexStart + 5] = vertStart + 1;

            // Corners start at the origin, so the quad has no area until the first update writes
            // real positions.
            mesh.Vertices[vertStart] = Vector3.zero;
            mesh.Vertices[vertStart + 1] = Vector3.zero;
            mesh.Vertices[vertStart + 2] = Vector3.zero;
            mesh.Vertices[vertStart + 3] = Vector3.zero;

            mesh.IndiceChanged = mesh.VertChanged = true;
        }

        protected void ResetSegment()
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertStart = _vertSegment.VertStart;
            mesh.Vertices[vertStart] = Vector3.zero;
            mesh.Vertices[vertStart + 1] = Vector3.zero;
            mesh.Vertices[vertStart + 2] = Vector3.zero;
            mesh.Vertices[vertStart + 3] = Vector3.zero;
        }

        /// <summary>
        /// Only the x and z of _dir are set, and its y stays at its initial zero. The incoming ref
        /// values are ignored and overwritten. Scaling maps ScaleX to width and ScaleY to height
        /// and zeroes y, keeping the quad flat in XZ.
        /// </summary>
        private void _DoPivotAndScale(ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, ref Vector3 v4)
        {
            PPRendererData.EPivot pivot = _data.SpritePivot;
            if (pivot == PPRendererData.EPivot.TopLeft)
            {
                _dir.x = 1;
                _dir.z = -1;
            }
            else if (pivot == PPRendererData.EPivot.BottomLeft)
            {
                _dir.x = 1;
                _dir.z = 1;
            }
            else if (pivot == PPRendererData.EPivot.BottomRight)
            {
                _dir.x = -1;
                _dir.z = 1;
            }
            else if (pivot == PPRendererData.EPivot.TopRight)
            {
                _dir.x = -1;
                _dir.z = -1;
            }
            else if (pivot == PPRendererData.EPivot.BottomCenter)
            {
                _dir.x = 0;
                _dir.z = 1;
            }
            else if (pivot == PPRendererData.EPivot.TopCenter)
            {
                _dir.x = 0;
                _dir.z = -1;
            }
            else if (pivot == PPRendererData.EPivot.LeftCenter)
            {
                _dir.x = 1;
                _dir.z = 0;
            }
            else if (pivot == PPRendererData.EPivot.RightCenter)
            {
                _dir.x = -1;
                _dir.z = 0;
            }
            else if (pivot == PPRendererData.EPivot.Center)
            {
                // Center points _dir along +Z, the same as BottomCenter.
                _dir.x = 0;
                _dir.z = 1;
            }
            else if (_data.SpritePivot == PPRendererData.EPivot.Custom)
            {
                _dir.x = _data.CustomPivot.x;
                _dir.z = _data.CustomPivot.y;
            }

            Vector3 scaleV = new Vector3(_node.ScaleX, 0, _node.ScaleY);
            v1 = Vector3.Scale(_v1, scaleV);
            v2 = Vector3.Scale(_v2, scaleV);
            v3 = Vector3.Scale(_v3, scaleV);
            v4 = Vector3.Scale(_v4, scaleV);
        }

        private void _DoSpriteXZRot(ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, ref Vector3 v4)
        {
            // The rotations apply to each corner from right to left: spin about Y by the node's
            // rotation in degrees, tilt the quad's up axis onto SpriteNormal, optionally turn _dir
            // onto the node's movement direction, and in World space apply the emitter's rotation.
            // Last, the node's position is added.
            Quaternion rot = Quaternion.AngleAxis(_node.Rotation, Vector3.up);
            Quaternion alignwithNorial = Quaternion.FromToRotation(Vector3.up, _data.SpriteNormal);
            Quaternion alongDirection = Quaternion.identity;

            if (_data.SpriteAlongDirection)
            {
                alongDirection = Quaternion.FromToRotation(_dir, _node.TransformedDirection);
            }

            if (_node.Layer.SimulationSpace == ESimulationSpace.World)
            {
                alongDirection = _node.Emitter.ClientRotAlways * alongDirection;
            }

            v1 = alongDirection * alignwithNorial * rot * v1 + _node.Position;
            v2 = alongDirection * alignwithNorial * rot * v2 + _node.Position;
            v3 = alongDirection * alignwithNorial * rot * v3 + _node.Position;
            v4 = alongDirection * alignwithNorial * rot * v4 + _node.Position;

        }

        /// <summary>
        /// Only the optional along-direction turn and the translation apply here. The node's
        /// rotation and the sprite normal play no part, because UpdateBillboardSelf rebuilds the
        /// corners facing the camera afterwards.
        /// </summary>
        private void _DoBillboardSelfRot(ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, ref Vector3 v4)
        {
            Quaternion rot = Quaternion.identity;
            Quaternion cameraEuler = Quaternion.identity;

            if (_data.SpriteAlongDirection)
            {
                cameraEuler = Quaternion.FromToRotation(_dir, _node.TransformedDirection);
            }

            v1 = cameraEuler * rot * v1 + _node.Position;
            v2 = cameraEuler * rot * v2 + _node.Position;
            v3 = cameraEuler * rot * v3 + _node.Position;
            v4 = cameraEuler * rot * v4 + _node.Position;

        }

        /// <summary>
        /// Corners stay around the origin here; UpdateBillboard adds the camera rotation and the
        /// node position.
        /// </summary>
        private void _DoBillboardRot(ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, ref Vector3 v4)
        {
            Quaternion rot = Quaternion.AngleAxis(_node.Rotation, Vector3.up);

            Vector3 scaleV = new Vector3(_node.ScaleX, 0, _node.ScaleY);
            v1 = rot * (Vector3.Scale(_v1, scaleV));
            v2 = rot * (Vector3.Scale(_v2, scaleV));
            v3 = rot * (Vector3.Scale(_v3, scaleV));
            v4 = rot * (Vector3.Scale(_v4, scaleV));
        }

        /// <summary>
        /// Reduces the quad to a spine between two edge midpoints, then rebuilds it facing the
        /// camera like a two-point trail. Horizontal stretch uses the top (v1,v4) and bottom
        /// (v2,v3) edge midpoints, with the top edge length as width. Otherwise it uses the left
        /// (v1,v2) and right (v4,v3) midpoints, with the left edge length. Each end gets its own
        /// side vector from the cross product of the spine and that end's direction to the camera.
        /// </summary>
        private void UpdateBillboardSelf()
        {
            Vector3 v1 = Vector3.zero;
            Vector3 v2 = Vector3.zero;
            Vector3 v3 = Vector3.zero;
            Vector3 v4 = Vector3.zero;

            _DoPivotAndScale(ref v1, ref v2, ref v3, ref v4);

            _DoBillboardSelfRot(ref v1, ref v2, ref v3, ref v4);

            Vector3 finalC = Vector3.zero;
            Vector3 finalV = Vector3.zero;
            float widthOrHeight = 0;

            // to iterpolate x
            if (_data.SpriteUVStretch == PPRendererData.EUVStretch.Horizontal)
            {
                finalC = (v1 + v4) / 2f;
                finalV = (v2 + v3) / 2f;
                Vector3 width = v4 - v1;
                widthOrHeight = width.magnitude;
            }
            // to iterpolate y
            else
            {
                finalC = (v1 + v2) / 2f;
                finalV = (v4 + v3) / 2f;
                Vector3 height = v2 - v1;
                widthOrHeight = height.magnitude;
            }

            // Positions are multiplied by the manager scale before being compared with the
            // camera's position.
            Vector3 centerV2LookAtPosV = Vector3.one * _node.Layer.Manager.Scale;

            Vector3 centerV2EmitPosV = Vector3.Scale(finalC, centerV2LookAtPosV) - Vector3.Scale(finalV, centerV2LookAtPosV);
            Vector3 centerV2Cam = _node.Layer.MyCamera.transform.position - Vector3.Scale(finalC, centerV2LookAtPosV);
            Vector3 offsetNor = Vector3.Cross(centerV2EmitPosV, centerV2Cam);
            offsetNor.Normalize();
            // Each side vector is half the edge length, so the rebuilt edge keeps its original
            // width; for example, an edge of length 2 puts the corners 1 unit either side of its
            // midpoint.
            offsetNor *= (widthOrHeight * 0.5f);

            Vector3 offOriNor = _node.Layer.MyCamera.transform.position - Vector3.Scale(finalV, centerV2LookAtPosV);
            Vector3 offOriNor2 = Vector3.Cross(centerV2EmitPosV, offOriNor);
            offOriNor2.Normalize();
            offOriNor2 *= (widthOrHeight * 0.5f);

            if (_data.SpriteUVStretch == PPRendererData.EUVStretch.Horizontal)
            {
                v1 = finalC - offsetNor;
                v4 = finalC + offsetNor;

                v2 = finalV - offOriNor2;
                v3 = finalV + offOriNor2;

            }
            else
            {
                v1 = finalC - offsetNor;
                v2 = finalC + offsetNor;

                v4 = finalV - offOriNor2;
                v3 = finalV + offOriNor2;
            }

            ApplyToSegment(v1, v2, v3, v4);
        }

        private void UpdateBillboard()
        {
            Vector3 v1 = Vector3.zero;
            Vector3 v2 = Vector3.zero;
            Vector3 v3 = Vector3.zero;
            Vector3 v4 = Vector3.zero;

            _DoBillboardRot(ref v1, ref v2, ref v3, ref v4);

            Transform camTrans = _node.Layer.MyCamera.transform;
            // The rotation's forward is the camera's up and its up is the camera's back. This maps
            // the quad's local Z to camera up and its local Y normal toward the camera, laying the
            // XZ quad in the view plane.
            Quaternion rot = Quaternion.LookRotation(camTrans.rotation * Vector3.up, camTrans.rotation * Vector3.back);

            // Uses unit scale because _DoBillboardRot has already applied the node scale.
            _worldMat.SetTRS(_node.Position, rot, Vector3.one);

            Matrix4x4 mvMat = _worldMat;
            v1 = mvMat.MultiplyPoint3x4(v1);
            v2 = mvMat.MultiplyPoint3x4(v2);
            v3 = mvMat.MultiplyPoint3x4(v3);
            v4 = mvMat.MultiplyPoint3x4(v4);

            ApplyToSegment(v1, v2, v3, v4);
        }

        /// <summary>
        /// A flat sprite oriented by the sprite normal, the node rotation and optionally the
        /// movement direction, independent of the camera.
        /// </summary>
        private void UpdateSpriteXZ()
        {
            Vector3 v1 = Vector3.zero;
            Vector3 v2 = Vector3.zero;
            Vector3 v3 = Vector3.zero;
            Vector3 v4 = Vector3.zero;

            _DoPivotAndScale(ref v1, ref v2, ref v3, ref v4);

            _DoSpriteXZRot(ref v1, ref v2, ref v3, ref v4);

            ApplyToSegment(v1, v2, v3, v4);
        }

        /// <summary>
        /// Writes positions only; UVs and colors are set through SetUV and SetColor.
        /// </summary>
        private void ApplyToSegment(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            int vertStart = _vertSegment.VertStart;
            PPMesh mesh = _vertSegment.Pool;
            mesh.Vertices[vertStart] = v1;
            mesh.Vertices[vertStart + 1] = v2;
            mesh.Vertices[vertStart + 2] = v3;
            mesh.Vertices[vertStart + 3] = v4;
        }

    }

}
