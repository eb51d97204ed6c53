/*
 * Draws a camera-facing ribbon that follows a particle, stored as a ring buffer of trail points in
 * _elementArray. The head is the newest point and moves backward through the array as points are
 * added; the tail is the oldest, reached by walking from the head by +1 with wrap-around. Each
 * OnUpdate moves the head toward the node, adds points once it is an element length away and trims
 * the tail to hold the total length. It then rebuilds two vertices per point and, only after
 * points were added, the index list. Point objects are recycled through _elementPool.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PP
{
    public class PPRibbonTrailRenderer : PPRenderer
    {
        /// <summary>
        /// One trail point: Position is its centre, Width its full width before scaling, and Offset
        /// a sideways shift along the ribbon's width direction.
        /// </summary>
        public class Element
        {
            public Vector3 Position;
            public float Width;
            public float Offset = 1;
        }

        protected Element[] _elementArray;
        protected List<Element> _elementPool = new List<Element>();
        /// <summary>
        /// Sentinel for _head and _tail before any point has been added.
        /// </summary>
        protected const int CHAIN_EMPTY = 9999999;
        protected int _head;
        protected int _tail;
        /// <summary>
        /// Set by AddElememt; vertices live at fixed array slots while the chain's start moves, so
        /// indices must be rebuilt after each add.
        /// </summary>
        protected bool _indexDirty;

        protected float _trailLen;
        /// <summary>
        /// Distance between consecutive points: the trail length divided by MaxElement - 2.
        /// </summary>
        protected float _elemLen;
        protected float _squaredElemLen;

        protected float _startTrailLen;
        protected float _startTrailWidth;

        private Vector3 _lastClientPos;

        public PPRibbonTrailRenderer(PPRendererData data) : base(data)
        {
        }

        public override void Initialize(PPNode node)
        {
            base.Initialize(node);

            // Two vertices per point, and two triangles between each pair of neighbouring points.
            _vertSegment = node.ParticleMesh.GetVertices(_data.RibbonTrailMaxElement * 2, (_data.RibbonTrailMaxElement - 1) * 6);
            _elementArray = new Element[_data.RibbonTrailMaxElement];
            _head = _tail = CHAIN_EMPTY;

            _startTrailWidth = _data.RibbonTrailElementWidth.GetValue(node);

            // Two points are added up front so the chain already has a head and a parent for
            // UpdateRibbonElement; with 10 slots the head ends at 8 and the tail at 9.
            Element newEntry = new Element();
            AddElememt(newEntry);
            newEntry = new Element();
            AddElememt(newEntry);

            _startTrailLen = _data.RibbonTrailLen.GetValue(_node.EmitterElapsedTime);
            SetTrailLen(_startTrailLen * _node.OriScaleY);

            // The pool starts with one spare per slot; UpdateRibbonElement takes from its front
            // and AddElememt returns displaced points to it.
            for (int i = 0; i < _data.RibbonTrailMaxElement; i++) {
                _elementPool.Add(new Element());
            }
        }

        public override void OnDead()
        {
            base.OnDead();

            // Collapses every point onto the client position so the ribbon has no area while dead.
            ResetElementsPos(_node.ClientPos);
            UpdateVertices();
        }

        public override void OnRebirth()
        {
            base.OnRebirth();

            _startTrailLen = _data.RibbonTrailLen.GetValue(_node.EmitterElapsedTime);
            SetTrailLen(_startTrailLen * _node.OriScaleY);

            Vector3 pos = _node.GetScaledPos(_node.Position);

            // In local simulation the node position is relative to the emitter, so the client
            // position is added before scaling.
            if (_node.Layer.SimulationSpace == PPLayer.ESimulationSpace.Local)
            {
                pos = _node.GetScaledPos(_node.Position + _node.Emitter.ClientPos);
            }

            // Starting all points at one spot keeps the new life from drawing a band back to where
            // the previous life ended.
            ResetElementsPos(pos);
            UpdateVertices();

            // Baseline for CheckUpdateSync's per-frame movement.
            _lastClientPos = _node.ClientPos;
        }

        void CheckUpdateSync()
        {
            // Client movement since the last frame, divided by the manager scale to match trail
            // point units.
            Vector3 deltaClientPos = (_node.ClientPos - _lastClientPos) / _node.Layer.Manager.Scale;

            _lastClientPos = _node.ClientPos;

            // Shifts every point after the head by that movement so the trail moves with the
            // client; the head is skipped because UpdateRibbonElement sets it from the node
            // position.
            if (_head != CHAIN_EMPTY && _head != _tail)
            {
                int elemp = _head + 1;
                while (true)
                {
                    int e = elemp;
                    if (e == _data.RibbonTrailMaxElement)
                    {
                        e = 0;
                    }

                    _elementArray[e].Position += deltaClientPos;

                    if (e == _tail)
                    {
                        break;
                    }

                    elemp = e + 1;
                }
            }
        }

        protected void UpdateRibbonElement()
        {
            bool newElementNeeded = false;
            // Loops until the node is within one element length of the newest point, so a large
            // jump adds several points in one frame.
            while (!newElementNeeded)
            {
                // Vertex is tracking parent, so update
                Element elem = _elementArray[_head];

                int next = _head + 1;

                if (next == _data.RibbonTrailMaxElement) next = 0;

                Element elemParent = _elementArray[next];

                // Vector to update node (ie. delta)
                Vector3 newPos = _node.Position;

                Vector3 diff = newPos - elemParent.Position;

                float length = diff.sqrMagnitude;

                float mlen = _elemLen;

                float sql = _squaredElemLen;

                // Compared squared, which avoids a square root when no point is needed.
                if (length >= sql)
                {
                    // Clamp to max element distance
                    Vector3 clampedDiff = diff * (mlen / diff.magnitude);

                    // The current head is pinned exactly one element length from its parent, and a
                    // new head is started at the node.
                    elem.Position = elemParent.Position + clampedDiff;

                    // New element at the front with last position
                    Element newElem = _elementPool[0];
                    _elementPool.RemoveAt(0);

                    newElem.Position = newPos;

                    AddElememt(newElem);

                    // Width is sampled from the node when the point is created, so width can vary
                    // along the trail.
                    newElem.Width = _data.RibbonTrailElementWidth.GetValue(_node);

                    // We now need one less new element
                    diff = newPos - elem.Position;

                    if (diff.sqrMagnitude <= sql)
                    {
                        newElementNeeded = true;
                    }
                } 
                else
                {
                    // We can happily update this element and still be within the distance.
                    elem.Position = newPos;
                    newElementNeeded = true;
                }

                // When the buffer is full, the tail segment is cut to mlen minus the head segment,
                // so the two partial segments add up to one element length; for example, elemLen 1
                // and a head segment of 0.3 leave a tail segment of 0.7.
                if ((_tail + 1) % _data.RibbonTrailMaxElement == _head)
                {
                    Element end = _elementArray[_tail];

                    int prev;

                    if (_tail == 0)
                    {
                        prev = _data.RibbonTrailMaxElement - 1;
                    }
                    else
                    {
                        prev = _tail - 1;
                    }

                    Element prevToEnd = _elementArray[prev];

                    Vector3 endToPrev = end.Position - prevToEnd.Position;
                    float len = endToPrev.magnitude;

                    // A zero-length tail segment has no direction to scale, so it is left as is.
                    if(len > Mathf.Epsilon)
                    {
                        float removeLen = mlen - diff.magnitude;
                        endToPrev *= removeLen / len;
                        end.Position = prevToEnd.Position + endToPrev;
                    }
                }
            }
        }

        protected void SetTrailLen(float len)
        {
            // Lengths below 0.001 become 0.001, which keeps _elemLen above zero.
            len = Mathf.Clamp(len, 0.001f, len);
            _trailLen = len;
            // For example, length 8 with 10 slots gives an element length of 1 and a squared
            // length of 1.
            _elemLen = _trailLen / (_data.RibbonTrailMaxElement - 2);
            _squaredElemLen = _elemLen * _elemLen;
        }

        void ScaleLength()
        {
            float scale = _node.ScaleY * _node.OriScaleY;
            // Scale is held at 0.1 or more, so the trail cannot shrink below a tenth of its start
            // length.
            scale = Mathf.Clamp(scale, 0.1f, scale);
            SetTrailLen(_startTrailLen * scale);
        }

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            // Trail length follows scale only when a scale modifier is present.
            if (_node.Layer.GetModifier(NodeModifierData.EType.Scale) != null) {
                ScaleLength();
            }

            if (_node.Layer.RendererData.RibbonTrailSyncToClient) 
            {
                CheckUpdateSync();
            }

            // Order matters: points move first, vertices are built from them, then indices are
            // rebuilt if AddElememt marked them dirty.
            UpdateRibbonElement();
            UpdateVertices();
            UpdateIndices();
        }

        protected void UpdateVertices()
        {
            Vector3 norm;
            float vcoord = 0;
            float ecoord = 0;
            float tlen = _trailLen;

            // Positions are scaled only for the direction and camera vectors; vertex positions use
            // the raw point positions.
            Vector3 scale = Vector3.one * _node.Layer.Manager.Scale;

            if (_head != CHAIN_EMPTY && _head != _tail)
            {
                int p1 = _head;
                int n = _head;

                while (true)
                {
                    if (n == _data.RibbonTrailMaxElement) n = 0;

                    Element e1 = _elementArray[n];

                    if (n  * 2 >= 65536)
                    {
                        Debug.LogError("Too many elements!");
                    }

                    int vertexBase = _vertSegment.VertStart + n * 2;

                    int p2 = n + 1;
                    if (p2 == _data.RibbonTrailMaxElement) p2 = 0;

                    // Tangent along the trail: forward difference at the head, backward at the
                    // tail, central in between.
                    if (n == _head)
                    {
                        // Use diff between this and next
                        norm = Vector3.Scale(_elementArray[p2].Position, scale) - Vector3.Scale(e1.Position, scale);
                    } else if (n == _tail)
                    {
                        // Use diff between prev and this
                        norm = Vector3.Scale(e1.Position, scale) - Vector3.Scale(_elementArray[p1].Position, scale);
                    } else
                    {
                        // Use diff between prev and next
                        norm = Vector3.Scale(_elementArray[p2].Position, scale) - Vector3.Scale(_elementArray[p1].Position, scale);
                    }

                    // Fraction of the trail length from the head to this point; it drives the
                    // width curve, the gradient and the v coordinate.
                    float uvRatio = ecoord / tlen;

                    float widthAdd = 1;

                    if (_data.RibbonTrailControlElement)
                    {
                        widthAdd = _data.RibbonTrailWidthAdd.EvaluateByT(uvRatio);
                    }

                    // Crossing the tangent with the vector to the camera gives a width direction
                    // perpendicular to both, so the ribbon faces the camera.
                    Vector3 camBasedNorm = _node.Layer.MyCamera.transform.position - Vector3.Scale(e1.Position, scale);
                    Vector3 a = Vector3.Cross(norm, camBasedNorm);
                    a.Normalize();

                    // Offset uses the unit width direction, so swing does not depend on width or
                    // scale.
                    Vector3 offsetDiff = a * e1.Offset;

                    // Half the width goes on each side, scaled by the width curve, the point width
                    // and the node's horizontal scales.
                    a *= widthAdd * e1.Width * 0.5f * _node.ScaleX * _node.OriScaleX;

                    Vector3 v1 = e1.Position - a + offsetDiff;
                    Vector3 v2 = e1.Position + a + offsetDiff;

                    PPMesh mesh = _vertSegment.Pool;

                    vcoord = (ecoord / tlen) * _node.UVDimension.y;

                    Vector2 uv = Vector2.zero;

                    mesh.Vertices[vertexBase] = v1;
                    mesh.Colors[vertexBase] = _node.Color;

                    if (_data.RibbonTrailControlElement)
                    {
                        mesh.Colors[vertexBase] = _data.RibbonTrailGradient.Evaluate(uvRatio) * _node.Color;
                    }

                    // The -a side gets the right u edge and the +a side the left; v starts at the
                    // top of the UV rectangle at the head and runs downward along the trail.
                    uv.x = _node.UVStart.x + (_node.UVDimension.x * 1);
                    uv.y = _node.UVStart.y + _node.UVDimension.y - vcoord;
                    mesh.UVs[vertexBase] = uv;

                    mesh.Vertices[vertexBase + 1] = v2;
                    mesh.Colors[vertexBase + 1] = _node.Color;

                    if (_data.RibbonTrailControlElement)
                    {
                        mesh.Colors[vertexBase + 1] = _data.RibbonTrailGradient.Evaluate(uvRatio) * _node.Color;
                    }

                    uv.x = _node.UVStart.x + (_node.UVDimension.x * 0);
                    uv.y = _node.UVStart.y + _node.UVDimension.y - vcoord;
                    mesh.UVs[vertexBase + 1] = uv;

                    if (n == _tail)
                        break;

                    p1 = n;

                    // Head and last segments use their real lengths because they are partial,
                    // while middle segments count as _elemLen. For example, with trail length 8
                    // and a head segment of 0.3, the second point's ratio is 0.0375.
                    if (n == _head || p2 == _tail)
                    {
                        ecoord += (_elementArray[p2].Position - e1.Position).magnitude;
                    } else {
                        ecoord += _elemLen;
                    }

                    n += 1;
                }

                _vertSegment.Pool.UVChanged = true;
                _vertSegment.Pool.VertChanged = true;
                _vertSegment.Pool.ColorChanged = true;
            }
        }

        public void UpdateIndices()
        {
            // Skipped when no point has been added since the last rebuild.
            if (!_indexDirty) {
                return;
            }

            PPMesh mesh = _vertSegment.Pool;

            if (_head != CHAIN_EMPTY && _head != _tail)
            {
                int p1 = _head;
                int index = 0;
                while (true) 
                {
                    int p2 = p1 + 1;

                    if (p2 == _data.RibbonTrailMaxElement) p2 = 0;

                    if (p2 * 2 >= 65536)
                    {
                        // we almost certainly ran out of 16-bit vertex indices
                        Debug.LogError("Too many elements!");
                    }

                    // Vertices are addressed by array slot, while the index block is filled in
                    // chain order from the head.
                    int vertexBase = _vertSegment.VertStart + p2 * 2;

                    int vertexBase1 = _vertSegment.VertStart + p1 * 2;

                    int indexBase = _vertSegment.IndexStart + index * 6;
                    // The quad between p1 and p2 becomes triangles (p1 left, p1 right, p2 left)
                    // and (p1 right, p2 right, p2 left).
                    mesh.Indices[indexBase]     = vertexBase1;
                    mesh.Indices[indexBase + 1] = vertexBase1 + 1;
                    mesh.Indices[indexBase + 2] = vertexBase;

                    mesh.Indices[indexBase + 3] = vertexBase1 + 1;
                    mesh.Indices[indexBase + 4] = vertexBase + 1;
                    mesh.Indices[indexBase + 5] = vertexBase;

                    if (p2 == _tail)
                        break;

                    p1 = p2;
                    index++;
                }

                mesh.IndiceChanged = true;
            }

            _indexDirty = false;
        }

        protected void AddElememt(Element dtls)
        {
            // The first point goes in the last slot; later points move the head back by one with
            // wrap-around.
            if (_head == CHAIN_EMPTY)
            {
                _tail = _data.RibbonTrailMaxElement - 1;
                _head = _tail;
                _indexDirty = true;
            } else
            {
                if (_head == 0)
                {
                    _head = _data.RibbonTrailMaxElement - 1;
                } else
                {
                    _head--;
                }

                // When the head catches up with the tail, the buffer is full, so the tail steps
                // back and the oldest point is dropped.
                if (_head == _tail)
                {
                    if (_tail == 0)
                    {
                        _tail = _data.RibbonTrailMaxElement - 1;
                    } else
                    {
                        _tail--;
                    }
                }
            }

            // The object already at the new head slot goes back to the pool for reuse.
            if (_elementArray[_head] != null) {
                _elementPool.Add(_elementArray[_head]);
            }

            // New points start with the initial width and, with element control on, a swing offset
            // sampled at the node's elapsed time.
            dtls.Width = _startTrailWidth;
            dtls.Offset = 0;

            if (_data.RibbonTrailControlElement)
            {
                dtls.Offset = _data.RibbonTrailSwing.Evaluate(_node.ElapsedTime, _node);
            }

            _elementArray[_head] = dtls;
            _indexDirty = true;
        }

        protected void ResetElementsPos(Vector3 pos)
        {
            // Walks from head to tail with wrap-around and resets every point's position, width
            // and offset, using swing at time 0 when element control is on.
            if (_head != CHAIN_EMPTY && _head != _tail)
            {
                int elemp = _head;
                while (true)
                {
                    int e = elemp;
                    if (e == _data.RibbonTrailMaxElement)
                    {
                        e = 0;
                    }

                    _elementArray[e].Position = pos;
                    _elementArray[e].Width = _startTrailWidth;

                    _elementArray[e].Offset = 0;

                    if (_data.RibbonTrailControlElement)
                    {
                        _elementArray[e].Offset = _data.RibbonTrailSwing.Evaluate(0, _node);
                    }

                    if (e == _tail)
                    {
                        break;
                    }

                    elemp = e + 1;
                }
            }
        }
    }
} // namespace PP
