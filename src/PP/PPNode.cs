/*
 * Holds one pooled particle's state and drives it from spawn to death. Initialize binds the node
 * to a layer, mesh and emitter, builds its own initializer, modifier and renderer instances, and
 * clones sub-emitters. Start resets the per-spawn state and calls OnRebirth, which runs the
 * initializers, starts the birth sub-emitters and derives the starting velocity. Each Update runs
 * the unmasked modifiers and any pending bounce, moves the node by its velocity, advances a kill
 * callback and tests collisions. It then gives the renderer a scale-adjusted position, and on
 * expiry hands the node back to the emitter and calls OnDead.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PP {
    public class PPNode {
        public GameObject CustomParamObj;
        /// <summary>
        /// Each Ori value is reset together with its current counterpart in OnRebirth, before the
        /// initializers run, so every spawn starts from identity scale, zero rotation, full UV rect
        /// and white.
        /// </summary>
        public float OriScaleX = 1f, OriScaleY = 1f, OriScaleZ = 1f, OriRotation;
        public Vector3 OriPosition;
        /// <summary>
        /// The client position captured in Start; in World simulation space it is the origin used
        /// by the scale offset, so the particle does not follow later emitter moves.
        /// </summary>
        public Vector3 OriBasePos;
        public Vector2 OriUVStart = Vector2.zero, OriUVDimension = Vector2.one;
        public Color OriColor = Color.white;

        public Vector3 Position;
        public float ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f;
        public float Rotation;
        public float DirectionSpeed;
        public Vector3 Velocity = Vector3.zero;
        public Vector3 Direction = Vector3.up;
        public Vector3 OriDirection = Vector3.up;
        public bool DirInheritRotation = true;
        public Vector2 UVStart = Vector2.zero, UVDimension = Vector2.one;
        public Color Color = Color.white;

        /// <summary>
        /// Reset to zero by Initialize and again on every rebirth.
        /// </summary>
        public float BombModifierTime;
        public float BombMag;       

        public float ScaleAddX; //縮放的附加參數, 隨時間增加
        public float ScaleAddY;
        public float RotationAdd;
        public int UVRandomStart;   //UV起始值隨機參數, UVAnim用
        public int UVRandomRow;     //uv所選取的列數

        //# region ExternForce  
        public float GravityMag;
        public Vector3 GravityDir = Vector3.up;
        /// <summary>
        /// Both flags are cleared on every rebirth; the Texture and SkinnedMesh collision tests
        /// only run while the matching flag is set.
        /// </summary>
        public bool GravityTextureActiveted;
        public bool GravityMeshActiveted;
        public Vector3 GravityTexturePoint = Vector3.zero;
        public Vector3 GravityMeshPoint = Vector3.zero;
        public float TurbulenceMag;
        public Vector3 TurbulenceForce = Vector3.one;
        public float VortexMag;
        public float VortexOriginalRadius;
        public Vector3 VortexDir = Vector3.up;
        public float DragMagnitude;

        public float Acceleration;

        //#endregion ExternForce

        public float ShaderParam1;
        public float ShaderParam2;
        public float ShaderParam3;
        public float ShaderParam4;
        public float ShaderParam5;
        public float ShaderParam6;
        public float ShaderParam7;

        /// <summary>
        /// Rebuilt in Initialize with one instance per entry of the layer's data arrays, kept in
        /// layer order, which is also the order they run in.
        /// </summary>
        protected List<NodeInitializer> _initializers = new List<NodeInitializer>();
        protected List<NodeModifier> _modifiers = new List<NodeModifier>();

        /// <summary>
        /// Always a world-space position (CheckedPos at Start, the world position after each
        /// Update), so collision sweeps and death sub-emitters can use it directly.
        /// </summary>
        protected Vector3 _lastPosition;    //上一個位置
        /// <summary>
        /// Bit n set means the modifier whose EType value is n is skipped in Update; Start clears
        /// it, so masks set by collisions last only until the next spawn.
        /// </summary>
        protected int _disModifierMask = 0;
        public int Index;       //此node在所屬的粒子陣列中是第幾個

        /// <summary>
        /// A negative life means the node never expires by time; see Life and IsDead.
        /// </summary>
        protected float _life = 0f;
        protected PPRenderer _renderer;
        protected PPLayer _layer;
        protected float _elapsedTime = 0f;
        protected PPMesh _mesh;
        private PPEmitter _emitter;
        private List<PPEmitter> _birthEmitter;
        private List<PPEmitter> _collisionEmitter;
        private List<PPEmitter> _deathEmitter;
        /// <summary>
        /// Stays false until the first OnRebirth, so the OnDead call made from Initialize stops the
        /// collision and death sub-emitters instead of starting the death ones.
        /// </summary>
        protected bool _getRebirthed;
        protected BounceModifier _bounceModifier;

        public delegate void CustomKill(float t, PPNode node);

        /// <summary>
        /// While set, Update calls it every frame with kill progress t, and plain life expiry no
        /// longer kills the node; only t reaching 1 does.
        /// </summary>
        public CustomKill _killCallback;
        protected float _beginKillStartTime;
        protected float _killTime;

        /// <summary>
        /// Edge flag: a collision fires only on the first frame of contact and is re-armed once the
        /// node leaves the collider.
        /// </summary>
        protected bool _collisionTriggered;
        protected int _collideCount = 0;

        /// <summary>
        /// In Local space Position is stored relative to the client, so adding ClientPos gives the
        /// world position; in World space Position already is one.
        /// </summary>
        public Vector3 CheckedPos {
            get {
                Vector3 returnPos = Position;
                if(Layer.SimulationSpace == PPLayer.ESimulationSpace.Local) {
                    returnPos += ClientPos;
                }
                return returnPos;
            }
        }

        /// <summary>
        /// Clears the type's bit; for EType value 3 the mask is 1 &lt;&lt; 3 = 8, and only that bit
        /// is removed.
        /// </summary>
        public void ActiveModifier(NodeModifierData.EType modifier) {
            int mod = 1 << (int)modifier;
            _disModifierMask &= ~mod;
        }
        
        public void DisableModifier(NodeModifierData.EType modifier) {
            int mod = 1 << (int)modifier;
            _disModifierMask |= mod;        //+2 ^modifier, 修改此modifier對應到的bit為1
        }
        
        public bool IsModifierDisabled(NodeModifierData.EType modifier) {
            int mod = 1 << (int)modifier;
            return (mod & _disModifierMask) != 0;
        }

        public void ClearDisModifierMask() {
            _disModifierMask = 0;
        }

        /// <summary>
        /// Returns 1 for infinite (negative) life, so callers dividing by Life get a finite value.
        /// </summary>
        public float Life {
            get {
                if(_life < 0f) {
                    return 1f;
                }
                return _life;
            }
        }

        /// <summary>
        /// With inheritance on, Direction is rotated by the emitter's current rotation; otherwise
        /// the stored OriDirection is used unrotated.
        /// </summary>
        public Vector3 TransformedDirection {
            get {
                if(DirInheritRotation) {
                    return Emitter.ClientRotAlways * Direction;
                } else {
                    return OriDirection;
                }
            }
        }

        public float EmitterElapsedTime {
            get {
                return Emitter.ElapsedTime;
            }
        }

        /// <summary>
        /// Needs a non-negative life, so nodes with negative life never report dead by time.
        /// </summary>
        public bool IsDead {            
            get {
                return (_elapsedTime >= _life && _life >= 0f);
            }
        }

        public PPRenderer Renderer {
            get {
                return _renderer;
            }
        }
        public PPLayer Layer {
            get {
                return _layer;
            }
        }
        public float ElapsedTime {
            get {
                return _elapsedTime;
            }
        }
        public PPEmitter Emitter {
            get {
                return _emitter;
            }
        }
        public void SetBounceModifier(Vector3 vel, float resis) {
            _bounceModifier = new BounceModifier(vel, resis);
        }
        public PPMesh ParticleMesh {
            get {
                return _mesh;
            }
        }

        //Called by PPEmitter and SubEmitter
        public void Initialize(PPLayer layer, PPMesh mesh, PPEmitter emitter) {
            // Each enabled sub-emitter group is cloned per node and registered with the owning
            // emitter; groups that are null or disabled leave the matching list null, which every
            // later use checks.
            if(layer.SubEmitterData.UseSubEmitters && layer.SubEmitterData.BirthEmitter != null) {
                _birthEmitter = layer.SubEmitterData.BirthEmitter.CloneSubEmitters();
                emitter.AddToSubEmitters(_birthEmitter);
            }
            if(layer.SubEmitterData.UseSubEmitters && layer.SubEmitterData.CollisionEmitter != null) {
                _collisionEmitter = layer.SubEmitterData.CollisionEmitter.CloneSubEmitters();
                emitter.AddToSubEmitters(_collisionEmitter);
            }
            if(layer.SubEmitterData.UseSubEmitters && layer.SubEmitterData.DeathEmitter != null) {
                _deathEmitter = layer.SubEmitterData.DeathEmitter.CloneSubEmitters();
                emitter.AddToSubEmitters(_deathEmitter);
            }

            // These fields must be set before the renderer and OnDead below, which read the layer
            // and the renderer.
            _emitter = emitter;
            _layer = layer;
            _mesh = mesh;
            _elapsedTime = 0f;

            _initializers.Clear();
            _initializers = new List<NodeInitializer>(layer.Initializers.Length);
            for(int i = 0; i < layer.Initializers.Length; i++) {
                NodeInitializerData d = layer.Initializers[i];
                _initializers.Add(d.CreateInstance());
            }            

            _modifiers.Clear();
            _modifiers = new List<NodeModifier>(layer.Modifiers.Length);
            for(int i = 0; i < layer.Modifiers.Length; i++) {
                NodeModifierData d = layer.Modifiers[i];
                _modifiers.Add(d.CreateInstance());
            }

            _renderer = layer.RendererData.CreateInstance();
            _renderer.Initialize(this);
            
            _getRebirthed = false;
            // With _getRebirthed still false, this leaves a fresh pooled node in the dead state:
            // renderer hidden and all its sub-emitters stopped.
            OnDead();
            BombModifierTime = 0f;
        }

        /// @summary:   Called when node is dead
        public void OnDead() {
            // Birth sub-emitters stop by the layer's configured stop type; any type other than
            // Immediately or Smoothly goes through the custom stop event.
            _renderer.OnDead();
            if(_layer.SubEmitterData.UseSubEmitters && _layer.SubEmitterData.BirthEmitter != null && _birthEmitter != null) {
                for(int i = 0; i < _birthEmitter.Count; i++) {
                    if(Layer.SubEmitterData.BirthEmitterStopType == EStopType.Immediately) {
                        _birthEmitter[i].StopImmediately();
                    } else if(Layer.SubEmitterData.BirthEmitterStopType == EStopType.Smoothly) {
                        _birthEmitter[i].StopSmoothly(Layer.SubEmitterData.BirthEmitterStopDuration);
                    } else {
                        _birthEmitter[i].StopCustom(Layer.SubEmitterData.BirthEmitterStopEvent, Layer.SubEmitterData.BirthEmitterStopDuration);
                    }
                }
            }

            
            // Collision sub-emitters are force-stopped only before the first rebirth; after that,
            // running collision effects play out.
            if(!_getRebirthed)
                if(_layer.SubEmitterData.UseSubEmitters && _layer.SubEmitterData.CollisionEmitter != null && _collisionEmitter != null) {
                    for(int i = 0; i < _collisionEmitter.Count; i++) {
                        _collisionEmitter[i].StopImmediately();
                    }
                }
            

            // Before any rebirth death sub-emitters are stopped; afterwards they are placed at the
            // last world position and started, producing the death effect.
            if(!_getRebirthed) {
                if(_layer.SubEmitterData.UseSubEmitters && _layer.SubEmitterData.DeathEmitter != null && _deathEmitter != null) {
                    for(int i = 0; i < _deathEmitter.Count; i++) {
                        _deathEmitter[i].StopImmediately();
                    }
                }
            } else {
                if(_layer.SubEmitterData.UseSubEmitters && _layer.SubEmitterData.DeathEmitter != null && _deathEmitter != null) {
                    for(int i = 0; i < _deathEmitter.Count; i++) {
                        _deathEmitter[i].FakeClientPos = _lastPosition;
                        _deathEmitter[i].Start();
                    }
                }
            }
        }

        /// @summary:   Called when respawned/dead
        public void OnRebirth() {
            //Reset the values first
            _getRebirthed = true;
            // Reset before the initializers so each one starts from identity values instead of the
            // previous spawn's.
            OriScaleX = ScaleX = 1f;
            OriScaleY = ScaleY = 1f;
            OriScaleZ = ScaleZ = 1f;
            OriRotation = Rotation = 0f;
            OriUVStart = UVStart = Vector2.zero;
            OriUVDimension = UVDimension = Vector2.one;
            OriColor = Color = Color.white;

            DoInitialize();            
            _renderer.OnRebirth();

            // Birth sub-emitters restart on each spawn; Update moves them with the node every
            // frame.
            if(_layer.SubEmitterData.UseSubEmitters && _layer.SubEmitterData.BirthEmitter != null && _birthEmitter != null) {
                for(int i = 0; i < _birthEmitter.Count; i++) {
                    _birthEmitter[i].Start();
                }
            }
            BombModifierTime = 0f;
            // Drops any bounce left from the previous spawn.
            _bounceModifier = null;

            GravityTextureActiveted = false;
            GravityMeshActiveted = false;
            // Computed after the initializers, so it uses whatever Direction, DirectionSpeed and
            // inheritance setting they left.
            Velocity = TransformedDirection * DirectionSpeed;

            // Modifiers get their per-spawn reset last, after velocity is known.
            for(int i = 0; i < _modifiers.Count; i++) {
                if(_modifiers[i].Data.IsEnabled) {           
                    _modifiers[i].OnRebirth(this);
                }                
            }
        }

        public Vector3 ClientPos {
            get {
                // Sub-emitters have no transform of their own and follow the position their parent
                // node writes into FakeClientPos.
                if(_emitter.IsSubEmitter) {
                    return _emitter.FakeClientPos;
                } else {
                    return _layer.transform.position;
                }
            }
        }

        private void DoInitialize() {
            for(int i = 0; i < _initializers.Count; i++) {
                // Disabled initializers are skipped without being removed, so toggling IsEnabled
                // takes effect on the next spawn.
                if(_initializers[i].Data.IsEnabled) {
                    _initializers[i].InitNode(this);
                }                
            }
        }

        public void BeginKill(PPStopEvent sevent, float duration) {
            // Wraps the stop event in a CustomKill delegate so both BeginKill overloads share the
            // same Update path.
            _killCallback = new CustomKill((float t, PPNode node) => { //將自定義結束事件,寫成lambda
                sevent.Invoke(t, node);
            });
            _killTime = duration;
            _beginKillStartTime = _elapsedTime;            
        }

        public void BeginKill(CustomKill cb, float duration) {
            _killCallback = cb;
            _killTime = duration;
            // Progress is measured from the node's current elapsed time, so t runs from 0 at this
            // call to 1 after duration seconds.
            _beginKillStartTime = _elapsedTime;
        }       

        public void BeginSmoothKill(float duration) {
           // Lerps the current colour, not the original, toward clear each frame, so fading
           // compounds and reaches clear by t = 1.
           BeginKill( (float t, PPNode node) =>{
                node.Color = Color.Lerp(node.Color, Color.clear, t);
            }, duration);
        }

        public void Start(float life, Vector3 emitPos) {
            // Clearing the kill callback restores normal life-based expiry for the new spawn.
            _life = life;
            _elapsedTime = 0f;
            _killCallback = null;

            Position = emitPos;
            // World-space nodes store absolute positions, so the client position is added once at
            // spawn; Local nodes keep emitPos as an offset.
            if (Layer.SimulationSpace == PPLayer.ESimulationSpace.World) {
                Position += ClientPos;
            }

            OriBasePos = ClientPos;
            OriPosition = Position;
            // Starting the sweep from the spawn position keeps the first collision test from
            // spanning back to wherever the node died.
            _lastPosition = CheckedPos;
            ClearDisModifierMask();
            
            _collisionTriggered = false;
            _collideCount = 0;
            // The mask, collision flag and count are cleared above first, so modifiers disabled by
            // earlier collisions run again and OnRebirth sees a clean state.
            OnRebirth();
        }

        public void CollisionDetection(Vector3 wPos, Vector3 lastPos) {
            // Takes world positions; dir is this frame's motion and also the fallback hit normal
            // (reversed motion) when a collision type gives none.
            bool triggered = false;
            GameObject gobj = null;

            Vector3 dir = wPos - lastPos;
            Vector3 hitNormal = -dir;


            //===========Collision Type: Sphere=========================
            if (Layer.CollisionData.CollisionType == PPCollisionData.ECollisionType.Sphere && Layer.CollisionData.CollisionTarget != null) {
                // Sphere test: hit when the node lies within ParticleRadius of the target's
                // position.
                Vector3 vDist = wPos - Layer.CollisionData.CollisionTarget.position;
                float dRadius = Layer.CollisionData.ParticleRadius;
                if ( vDist.sqrMagnitude <= dRadius * dRadius) {
                    if (!_collisionTriggered) {
                        triggered = true;
                    }
                    gobj = Layer.CollisionData.CollisionTarget.gameObject;
                } else {
                    _collisionTriggered = false;
                }
            } else //===========Collision Type: Layermask=========================
            if (Layer.CollisionData.CollisionType == PPCollisionData.ECollisionType.LayerMask) {
                // A near-zero move gives no usable direction, so the cast points straight down,
                // which still lets resting particles detect ground.
                if(dir.sqrMagnitude < 0.001f) {
                    dir = Vector3.down;
                }

                RaycastHit hit;
                // Starts CollisionOffset units behind the node along its motion and sweeps a
                // ParticleRadius sphere forward ParticleRadius units.
                if (Physics.SphereCast(wPos - dir.normalized * Layer.CollisionData.CollisionOffset, Layer.CollisionData.ParticleRadius, dir.normalized, out hit, Layer.CollisionData.ParticleRadius, Layer.CollisionData.CollisionLayerMask)) {
                    if (!_collisionTriggered) {
                        triggered = true;
                        hitNormal = hit.normal;
                    }
                    gobj = hit.collider.gameObject;
                } else {
                    _collisionTriggered = false;
                }
            } else
            //=============Collision Type: Plane, Use plane class ==============================
            if(Layer.CollisionData.CollisionType == PPCollisionData.ECollisionType.Plane) {
                // The test point is pushed ParticleRadius against the plane direction, so a hit
                // registers when the particle's surface, not its centre, crosses to the back side.
                if (!Layer.CollisionData.CollisionPlane.GetSide(wPos - Layer.CollisionData.CollisionPlaneDir * Layer.CollisionData.ParticleRadius)) {
                    if (!_collisionTriggered) {
                        triggered = true;                        
                        hitNormal = Layer.CollisionData.CollisionPlaneDir;
                    }
                    gobj = _layer.gameObject;
                } else {
                    _collisionTriggered = false;
                }
            }
            //=============Collision Type: Texture ==============================
            else if(Layer.CollisionData.CollisionType == PPCollisionData.ECollisionType.Texture) {
                // Uses the point recorded while gravity-to-texture was active; gobj stays null
                // because no scene object was hit.
                if(GravityTextureActiveted) {
                    Vector3 vDist = wPos - GravityTexturePoint;
                    float dRadius = Layer.CollisionData.ParticleRadius;
                    if(vDist.sqrMagnitude <= dRadius * dRadius) {
                        if(!_collisionTriggered) {
                            triggered = true;
                        }
                        gobj = null;
                    } else {
                        _collisionTriggered = false;
                    }
                }
            }
            //=============Collision Type: SkinnedMesh ==============================
            else if(Layer.CollisionData.CollisionType == PPCollisionData.ECollisionType.SkinnedMesh) {
                if(GravityMeshActiveted) {
                    Vector3 vDist = wPos - GravityMeshPoint;
                    float dRadius = Layer.CollisionData.ParticleRadius;
                    if(vDist.sqrMagnitude <= dRadius * dRadius) {
                        if(!_collisionTriggered) {
                            triggered = true;
                        }
                        gobj = null;
                    } else {
                        _collisionTriggered = false;
                    }
                }
            }

            /////////////////////////////////////////////////////////////////////////////////////////////////
            if (triggered) {
                // Arms the edge flag and counts hits; the count feeds the bounce limit, the decay
                // curve and the event.
                _collisionTriggered = true;
                _collideCount++;

                if(_layer.SubEmitterData.UseSubEmitters && _layer.SubEmitterData.CollisionEmitter != null && _collisionEmitter != null) {
                    for(int i = 0; i < _collisionEmitter.Count; i++) {
                        // Collision sub-emitters restart at the hit point, optionally facing back
                        // against the motion.
                        _collisionEmitter[i].FakeClientPos = wPos;
                        if(_layer.SubEmitterData.LookAtCollisionDir) {
                            _collisionEmitter[i].FakeRotation = Quaternion.LookRotation(-dir);
                        }
                        _collisionEmitter[i].Start();
                    }
                }

                // The event fires on every new hit, before the bounce-limit and response logic
                // below.
                Layer.CollisionData.CollisionEvent.Invoke(new CollideParam(CustomParamObj, gobj, wPos, dir.normalized, hitNormal.normalized, this, _collideCount));

                // Once the hit count reaches BounceCount the node stops and the normal collision
                // response is skipped; with BounceCount 3 the third hit ends it.
                if (Layer.CollisionData.BounceCountType == PPCollisionData.EBounceCount.Limited) {
                    if(_collideCount >= Layer.CollisionData.BounceCount) {
                        if (Layer.CollisionData.BounceStopType == EStopType.Immediately) {
                            // Infinite elapsed time and life 1 make IsDead true, so the Update in
                            // progress kills the node unless a kill callback is already running.
                            _elapsedTime = float.PositiveInfinity;
                            _life = 1f;                     
                        } else
                        if(Layer.CollisionData.BounceStopType == EStopType.Smoothly) {
                            BeginSmoothKill(Layer.CollisionData.BounceStopTime);
                        } else
                        if(Layer.CollisionData.BounceStopType == EStopType.Custom) {
                            BeginKill(Layer.CollisionData.BounceStopEvent, Layer.CollisionData.BounceStopTime);
                        }
                        return;
                    }
                }
                // Zeroing happens before the response, so a Bounce response sets its own velocity
                // through the bounce modifier.
                if(Layer.CollisionData.StopVelocityWhenCollided) {
                    Velocity = Vector3.zero;
                }
                
                if (Layer.CollisionData.OnCollision == PPCollisionData.EOnCollision.Nothing) {
                    
                    // Disables every modifier type whose bit is set in the layer mask until the
                    // next spawn.
                    int mask = Layer.CollisionData.DisableModifierMask; //hold mask param locally
                    PPTools.DisableModifierByMask(mask, this);

                } else if (Layer.CollisionData.OnCollision == PPCollisionData.EOnCollision.StopImmediately) {
                    _elapsedTime = float.PositiveInfinity;
                    _life = 1f;
               
                } else if (Layer.CollisionData.OnCollision == PPCollisionData.EOnCollision.Custom) {
                    BeginKill(Layer.CollisionData.CollidedStopEvent, Layer.CollisionData.CollidedStopTime);
                
                } else if (Layer.CollisionData.OnCollision == PPCollisionData.EOnCollision.Bounce) {
                    // Reflects this frame's motion about the hit normal.
                    Vector3 reflectDir = Vector3.Reflect(dir, hitNormal);
                    float decayMag = 1f;
                    
                    //To ensure correct decay value
                    if(Layer.CollisionData.BounceDecay < 0.1f) {
                        // Writes the clamped value back into the shared layer data, so it persists
                        // for every node of the layer.
                        Layer.CollisionData.BounceDecay = 0.1f;
                    }

                    // Strength falls off exponentially with each hit; with BounceDecay 1, hits 1,
                    // 2 and 3 give 1, about 0.37 and about 0.14.
                    decayMag = Mathf.Exp(-(_collideCount - 1) / (Layer.CollisionData.BounceDecay));
                    int mask = Layer.CollisionData.DisableModifierMask;
                    PPTools.DisableModifierByMask(mask, this);

                    SetBounceModifier(reflectDir.normalized * Layer.CollisionData.BounceStrength * decayMag, 
                                    Layer.CollisionData.BounceResistance);
                }
            }
        }//:End of CollisionDetection()

        public Vector3 GetScaledPos(Vector3 pos) {
            Vector3 returnPos = Vector3.zero;
            float scale = this.Layer.Manager.Scale;
            Vector3 emitPos = ClientPos;
            if(_layer.SimulationSpace == PPLayer.ESimulationSpace.World) {
                emitPos = OriBasePos;
            }
            // Same scale offset as in Update; with scale 0.5 the factor is (1 - 0.5) / 0.5 = 1, so
            // one full emitter position is added.
            returnPos = pos + emitPos * ((1f - scale) / scale);
            return returnPos;
        }

        /// @summary:   Called by PPEmitter every frame
        public void Update(float deltaTime) {
            // Within Update Position is temporarily made world-space for collision and rendering,
            // then restored to its stored space at the end.
            _elapsedTime += deltaTime;            

            // A modifier runs only if its data is enabled and its type bit is clear in the disable
            // mask.
            for (int i = 0; i < _modifiers.Count; i++) {
                if (!IsModifierDisabled(_modifiers[i].Data.Type) && _modifiers[i].Data.IsEnabled) {                    
                    _modifiers[i].ModifyNode(this, deltaTime);
                }
            }

            //If colliding
            if (_bounceModifier != null) {
                // DoBounce returns true when the bounce is finished, which releases it.
                if(_bounceModifier.DoBounce(this, deltaTime)) {
                    _bounceModifier = null;
                }
            }

            Position += Velocity * deltaTime;
            if(Layer.SimulationSpace == PPLayer.ESimulationSpace.Local) {
                Position += ClientPos;
            }

            // Snapshot of the world position, restored after the scale offset below.
            Vector3 currentPos = Position;         

            //Do killing events
            bool kill = false;
            if (_killCallback != null) { 
                // With duration 2 begun at 3 s, elapsed 4 s gives t = 0.5; the kill happens on the
                // first frame where t is at least 1.
                float t = (_elapsedTime - _beginKillStartTime) / _killTime;
                _killCallback(t, this);
                if (t >= 1f) {
                    kill = true;
                }
            }

            //Pos collision detection
            if (Layer.CollisionData.UseCollision) {
                // Sweeps from last frame's world position to this one.
                CollisionDetection(Position, _lastPosition);
            }

            Vector3 newVel = Position - _lastPosition;

            _lastPosition = Position;

            float scale = this.Layer.Manager.Scale;
            Vector3 emitPos;

            // Scale origin: the spawn-time base position in World space, the live client position
            // in Local space. Adding emitPos * (1 - s) / s and later multiplying by s gives s *
            // pos + (1 - s) * emitPos, which scales the particle's offset around that origin.
            if(_layer.SimulationSpace == PPLayer.ESimulationSpace.World) {
                emitPos = OriBasePos;
            } else {
                emitPos = ClientPos;
            }

            //The scale offset
            Position += emitPos * ((1f - scale) / scale);            

            // The renderer sees the scale-offset position.
            _renderer.OnUpdate(deltaTime);


            //Refresh sub emitter position
            if(_layer.SubEmitterData.UseSubEmitters && _layer.SubEmitterData.BirthEmitter != null && _birthEmitter != null) {
                for(int i = 0; i < _birthEmitter.Count; i++) {
                    // Birth sub-emitters follow the scaled node; e.g. scale 0.5, origin x 10, node
                    // x 12 gives x 11.
                    _birthEmitter[i].FakeClientPos = Position * scale;
                    if(Layer.SubEmitterData.LookToParentVelocity) {                        
                        _birthEmitter[i].FakeRotation = Quaternion.LookRotation(TransformedDirection);
                    }
                }
            }

            // Undoes the scale offset and world conversion so the next frame integrates from the
            // stored position.
            Position = currentPos;
            if(_layer.SimulationSpace == PPLayer.ESimulationSpace.Local) {
                Position -= ClientPos;
            }

            //Kill Node
            if (kill || (_killCallback == null && IsDead)) {
                // The emitter reclaims the node before OnDead stops or starts its sub-emitters.
                _emitter.KillParticle(this);
                OnDead();
            }     
        }      
    }

}//:End of namespace
