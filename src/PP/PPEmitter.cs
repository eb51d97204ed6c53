/*
 * Runs one particle layer's emission from a fixed pool of PPNode objects, sized by MaxParticles,
 * by moving nodes between a dead list and an active list rather than allocating new ones.
 * Initialize builds the pool, picks up a TimeScalar modifier, copies the burst settings and, for
 * skinned-mesh emission or gravity, bakes the mesh into a triangle list sorted by length. Each
 * Update first waits out DelayUpdate, then advances elapsed time, emits according to EmitType,
 * updates the active nodes and then any sub-emitters. The stop methods set _stopEmit and push
 * elapsed time to infinity so emission ends, and EmitFinished reports when nothing is left
 * running.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PP {
	public class PPEmitter {

		protected PPEmitterData _data;
		protected PPLayer _layer;
		protected float _elapsedTime;
		/// <summary>
		/// Used by Rate emission only: the number of nodes emitted since Start, so each frame emits
		/// just the gap between the expected total and this count.
		/// </summary>
		protected int _emittedNodeCount;
		protected bool _bursted;
		/// <summary>
		/// Used by Distance emission: the client position at the last emission, compared against
		/// the current position each frame.
		/// </summary>
		protected Vector3 _lastClientPos;
		protected Mesh _emitterMesh;
		public Mesh _gravityMesh;
		/// <summary>
		/// Lower bound of the random triangle range used for non-uniform skinned-mesh emission. It
		/// walks down from the last index by RandomSmooth per emitted node.
		/// </summary>
		public int _curTriangleIndex;
		protected PPMesh _mesh;
		private bool _stopEmit;
		public bool IsSubEmitter;
		protected List<PPEmitterData.BurstEmitter> _burstList;
		/// <summary>
		/// A negative value means emission never times out (see IsEmitTimeOver).
		/// </summary>
		protected float _duration;
		protected TimeScalar _timeScalar;
		public double EditorUpdateCost;
		/// <summary>
		/// Accumulates raw frame time until it reaches DelayUpdate. Only after that does
		/// _elapsedTime start to advance.
		/// </summary>
		protected float _delayCheckTime;

		private static System.Comparison<PPTriangle> lx;
		private static System.Comparison<PPTriangle> ly;

		protected List<PPNode> _activeParticles = new List<PPNode>();
		protected List<PPNode> _deadParticles = new List<PPNode>();
		public List<PPTriangle> _triangles = new List<PPTriangle>();
		public Vector3 FakeClientPos = Vector3.zero;
		public Quaternion FakeRotation = Quaternion.identity;
		protected List<PPEmitter> _subEmitterList = new List<PPEmitter>();

		public List<PPNode> ActiveNodes {
			get {
				return this._activeParticles;
			}
		}

		public List<PPNode> DeadNodes {
			get {
				return this._deadParticles;
			}
		}

		public float ElapsedTime {
			get {
				return this._elapsedTime;
			}
		}

		public PPEmitterData Data {
			get {
				return this._data;
			}
		}

		public PPLayer Layer {
			get {
				return this._layer;
			}
		}

		public PPMesh ParticleMesh {
			get {
				return this._mesh;
			}
		}

		public bool IsEmitTimeOver {
			get {
				// With a duration of zero, emission ends as soon as any time has elapsed.
				if(this._duration < 0f) {
					return false;
				} else {
					return this.ElapsedTime > this._duration;
				}
			}
		}

		public Vector3 ClientPos {
			get {
				// Sub-emitters do not follow the layer transform; whoever drives them must set
				// FakeClientPos.
				if(this.IsSubEmitter) {
					return this.FakeClientPos;
				} else {
					return this.Layer.transform.position;
				}
			}
		}

		public Quaternion ClientRot {
			get {
				// In World simulation space this reports no rotation. ClientRotAlways ignores the
				// space and is the one used for emit positions.
				if (this.Layer.SimulationSpace == PPLayer.ESimulationSpace.World) {
					return Quaternion.identity;
				}
				if(this.IsSubEmitter) {
					return this.FakeRotation;
				} else {
					return this.Layer.transform.rotation;
				}
			}
		}

		public Quaternion ClientRotAlways {
			get {
				if(this.IsSubEmitter) {
					return this.FakeRotation;
				} else {
					return this.Layer.transform.rotation;
				}
			}
		}

		private void CopyEmitterData() {
			// Each burst is copied into a new object so that setting IsTriggered marks this
			// emitter's copy and leaves the data asset unchanged.
			this._burstList = new List<PPEmitterData.BurstEmitter>();
			for (int i = 0; i < this._data.BurstEmitters.Count; i++) {
				PPEmitterData.BurstEmitter burstEmitter = new PPEmitterData.BurstEmitter();
				burstEmitter.Time = this._data.BurstEmitters[i].Time;
				burstEmitter.BurstCount = this._data.BurstEmitters[i].BurstCount;
				burstEmitter.IsTriggered = false;
				this._burstList.Add(burstEmitter);
			}
			this._duration = this._data.Duration;
		}

		public void AddToSubEmitters(List<PPEmitter> emitters) {
			this._subEmitterList.AddRange(emitters);
		}

		public void Initialize(PPLayer layer, PPMesh mesh) {
			this._timeScalar = null;
			int i;
			// If several TimeScalar modifiers exist, the last one in the array wins.
			for (i = 0; i < layer.Modifiers.Length; i++) {
				if (layer.Modifiers[i].Type == NodeModifierData.EType.TimeScalar) {
					this._timeScalar = ((layer.Modifiers[i].CreateInstance() as TimeScalar));
				}
			}

			this._layer = layer;
			layer.Emitter = this;
			this._mesh = mesh;
			this._data = layer.EmitterData;
			this._elapsedTime = 0f;
			this._activeParticles = new List<PPNode>(this._data.MaxParticles);
			this._deadParticles = new List<PPNode>(this._data.MaxParticles);
			this._subEmitterList.Clear();
			// The whole pool starts dead, with Index set to its slot number; uniform shapes later
			// read Index to space nodes evenly.
			for (i = 0; i < this._data.MaxParticles; i++) {
				PPNode node = new PPNode();
				node.Index = i;
				node.Initialize(layer, mesh, this);
				this._deadParticles.Add(node);
			}
			this._emittedNodeCount = 0;
			this._bursted = false;
			this.IsSubEmitter = false;
			this._lastClientPos = this.ClientPos;
			this._stopEmit = false;
			if (this._data.Shape == PPEmitterData.EEmitShape.Texture && this._data.TextureShape != null) {
				this._data.TextureShape.Initialize(this.Layer.Manager);
			}
			NodeModifierData modifier = layer.GetModifier(NodeModifierData.EType.Gravity);
			if (modifier != null && modifier.GravityTexture != null) {
				modifier.GravityTexture.Initialize(this.Layer.Manager);
			}
			this._delayCheckTime = 0f;
			this.CopyEmitterData();
			NodeModifierData modifier2 = this._layer.GetModifier(NodeModifierData.EType.Gravity);
			// The mesh is baked when emitting from the skinned mesh or when gravity uses it.
			// Otherwise _triangles keeps its earlier content, and an empty list leaves
			// _curTriangleIndex at -1.
			if ((this._data.Shape == PPEmitterData.EEmitShape.SkinnedMeshRenderer && this._data.SkinnedMesh != null) || (modifier2 != null && modifier2.GravityType == NodeModifierData.EGravityType.SkinnedMesh && this._data.SkinnedMesh != null)) {
				if (this._emitterMesh == null) {
					this._emitterMesh = new Mesh();
				}
				this._data.SkinnedMesh.BakeMesh(this._emitterMesh);
				this._triangles = new List<PPTriangle>();
				Vector3[] vertices = this._emitterMesh.vertices;
				int j = 0;
				int indexCount = this._emitterMesh.triangles.Length;
				while (j < indexCount) {
					int i1 = this._emitterMesh.triangles[j];
					int i2 = this._emitterMesh.triangles[j + 1];
					int i3 = this._emitterMesh.triangles[j + 2];
					PPTriangle item = new PPTriangle(vertices[i1], vertices[i2], vertices[i3]);
					this._triangles.Add(item);
					j += 3;
				}
			}
			// Triangles are sorted in ascending Length, so the highest index holds the longest
			// triangle and random picks start there.
			this._triangles.Sort((PPTriangle t1, PPTriangle t2) => t1.Length.CompareTo(t2.Length));
			this._curTriangleIndex = this._triangles.Count - 1;
		}

		/// <summary>
		/// Returns the spawn point relative to ClientPos, rotated by ClientRotAlways. The Texture
		/// shape returns early without that rotation.
		/// </summary>
		private Vector3 GetEmitPos(PPNode node) {
			Vector3 offset = this._data.ShapeOffset.GetValue(this.ElapsedTime);
			Vector3 pos = Vector3.zero;
			if (this._data.Shape == PPEmitterData.EEmitShape.Box) {
				Vector3 size = this._data.BoxSize.GetValue(this.ElapsedTime);
				pos.x = UnityEngine.Random.Range(-size.x / 2f, size.x / 2f);
				pos.y = UnityEngine.Random.Range(-size.y / 2f, size.y / 2f);
				pos.z = UnityEngine.Random.Range(-size.z / 2f, size.z / 2f);
				pos += offset;
			} else if (this._data.Shape == PPEmitterData.EEmitShape.Cone) {
				pos += offset;
			} else if (this._data.Shape == PPEmitterData.EEmitShape.Sphere) {
				Vector3 radiusVector = Vector3.up * this._data.SphereRadius.GetValue(this.ElapsedTime, null);
				// A random rotation of an up vector of radius length gives a point on the sphere
				// surface. The integer Range excludes 360, so angles run 0 to 359.
				Quaternion rotation = Quaternion.Euler(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360));
				pos = rotation * radiusVector + offset;
			} else if (this._data.Shape == PPEmitterData.EEmitShape.HemiSphere) {
				Vector3 radiusVector = Vector3.up * this._data.HemiSphereRadius.GetValue(this.ElapsedTime, null);
				// Pitch and roll are limited to ±90 degrees around up. The result is then turned
				// so that up points along HemiSphereDir.
				Quaternion randomRotation = Quaternion.Euler(UnityEngine.Random.Range(-90, 90), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(-90, 90));
				Quaternion dirRotation = Quaternion.FromToRotation(Vector3.up, this._data.HemiSphereDir.GetValue(this.ElapsedTime));
				pos = dirRotation * randomRotation * radiusVector + offset;
			} else if (this._data.Shape == PPEmitterData.EEmitShape.Circle) {
				Quaternion angleRotation = Quaternion.identity;
				if (!this._data.EmitUniformly) {
					angleRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f);
				} else {
					// Spaces nodes by pool slot. For example, with MaxParticles 8, node Index 2
					// gives 0.25, which is 90 degrees around the circle.
					float fraction = node.Index / (float)this._data.MaxParticles;
					angleRotation = Quaternion.Euler(0f, 360f * fraction, 0f);
				}
				Vector3 radiusVector = Vector3.left * this._data.CircleRadius.GetValue(this.ElapsedTime, null);
				Quaternion dirRotation = Quaternion.FromToRotation(Vector3.up, this._data.CircleDir.GetValue(this.ElapsedTime));
				pos = dirRotation * angleRotation * radiusVector + offset;
			} else if (this._data.Shape == PPEmitterData.EEmitShape.Line) {
				Vector3 ray = this._data.LineRay.GetValue(this.ElapsedTime);
				if (!this._data.EmitUniformly) {
					pos = ray.normalized * UnityEngine.Random.Range(0f, ray.magnitude) + offset;
				} else {
					float fraction = node.Index / (float)this._data.MaxParticles;
					pos = ray.normalized * ray.magnitude * fraction + offset;
				}
			} else if (this._data.Shape == PPEmitterData.EEmitShape.Texture && this._data.TextureShape != null) {
				if (!this._data.EmitUniformly) {
					// The texture shape yields a world position; subtracting ClientPos makes it
					// relative like the other shapes. Passing -1 requests a random point instead
					// of the one for this node's index.
					pos = this._data.TextureShape.GetEmitPos(-1) - this.ClientPos;
				} else {
					pos = this._data.TextureShape.GetEmitPos(node.Index) - this.ClientPos;
				}
				return pos;
			} else if (this._data.Shape == PPEmitterData.EEmitShape.SkinnedMeshRenderer && this._data.SkinnedMesh != null) {
				if (!this._data.EmitUniformly) {
					// The pick is taken from [_curTriangleIndex, Count), a range that widens as
					// the index decreases. For example, with 10 triangles and RandomSmooth 3,
					// picks come from {9}, then [6,10), [3,10) and [0,10); the index then drops to
					// -3 and is reset to 9.
					pos = this._triangles[UnityEngine.Random.Range(this._curTriangleIndex, this._triangles.Count)].GetPoint();
					this._curTriangleIndex -= this._data.RandomSmooth;
					if (this._curTriangleIndex < 0) {
						this._curTriangleIndex = this._triangles.Count - 1;
					}
				} else {
					int triangleIndex = node.Index % this._triangles.Count;
					pos = this._triangles[triangleIndex].GetPoint();
				}
				// Turns the mesh-space point into world space through the skinned renderer's
				// transform, then makes it relative to the client.
				pos = this._data.SkinnedMesh.transform.position + this._data.SkinnedMesh.transform.rotation * pos - this.ClientPos;
			}
			return this.ClientRotAlways * pos;
		}

		/// <summary>
		/// Takes the first count dead nodes. The caller must keep count within the dead list's
		/// size. RemoveRange runs after the loop so the indices stay valid while reading.
		/// </summary>
		private void RebirthParticles(int count) {
			for (int i = 0; i < count; i++) {
				PPNode node = this._deadParticles[i];
				this._activeParticles.Add(node);
				node.Start(this._data.ParticleLife.GetValue(this._elapsedTime, null), this.GetEmitPos(node));
			}
			this._deadParticles.RemoveRange(0, count);
		}

		private void RebirthParticleFrom(Vector3 pos, ref PPNode node) {
			// Assumes at least one dead node exists, which EmitAtPos checks. The new node is
			// returned through the ref parameter.
			PPNode particle = this._deadParticles[0];
			this._activeParticles.Add(particle);
			particle.Start(this._data.ParticleLife.GetValue(this._elapsedTime, null), pos);
			node = particle;
			this._deadParticles.RemoveRange(0, 1);
		}

		public void KillParticle(PPNode particle) {
			// Remove is a linear search over the active list.
			this._activeParticles.Remove(particle);
			this._deadParticles.Add(particle);
		}

		public bool EmitFinished {
			get {
				// Checks run in order: unfinished sub-emitters or live nodes mean not finished.
				// Then an explicit stop counts as finished. Distance emission is never finished by
				// itself, and neither is anything still inside its delay. A burst is finished once
				// its nodes are gone, and anything else only after a positive duration has passed.
				if (Layer.SubEmitterData.UseSubEmitters) {
					for (int i = 0; i < this._subEmitterList.Count; i++) {
						if (!this._subEmitterList[i].EmitFinished) {
							return false;
						}
					}
				}
				if (this._activeParticles.Count > 0) {
					return false;
				}
				if (this._stopEmit) {
					return true;
				}
				if (this._data.EmitType == PPEmitterData.EEmitType.Distance) {
					return false;
				}
				if (this._delayCheckTime < this.Data.DelayUpdate) {
					return false;
				}
				if (this._data.EmitType == PPEmitterData.EEmitType.Burst) {
					return true;
				}
				if (this._duration > 0f && this._elapsedTime > this._duration) {
					return true;
				}
				return false;
			}
		}

		public bool EmitAtPos(Vector3 pos, ref PPNode node, GameObject paramObj = null) {
			// Returns false when the pool is exhausted, leaving node unchanged.
			if (1 > this._deadParticles.Count) {
				return false;
			}
			this.RebirthParticleFrom(pos, ref node);
			node.CustomParamObj = paramObj;
			return true;
		}

		public void Start() {
			// StopImmediately returns every active node to the dead list, so the restart begins
			// with a full pool.
			if (this._activeParticles.Count > 0) {
				this.StopImmediately();
			}
			this._stopEmit = false;
			this._emittedNodeCount = 0;
			this._bursted = false;
			this._lastClientPos = this.ClientPos;
			this._elapsedTime = 0f;
			this._delayCheckTime = 0f;
			for (int i = 0; i < this._burstList.Count; i++) {
				this._burstList[i].IsTriggered = false;
			}
			// Killed nodes are appended in kill order, so indices are renumbered to keep uniform
			// shape spacing consistent after a restart.
			for (int i = 0; i < this._deadParticles.Count; i++) {
				this._deadParticles[i].Index = i;
			}
			NodeModifierData modifier = this._layer.GetModifier(NodeModifierData.EType.Gravity);
			// The skinned mesh is re-baked on every Start so emission follows the mesh's current
			// pose.
			if ((this._data.Shape == PPEmitterData.EEmitShape.SkinnedMeshRenderer && this._data.SkinnedMesh != null) || (modifier != null && modifier.GravityType == NodeModifierData.EGravityType.SkinnedMesh && this._data.SkinnedMesh != null)) {
				if (this._emitterMesh == null) {
					this._emitterMesh = new Mesh();
				}
				this._data.SkinnedMesh.BakeMesh(this._emitterMesh);
				this._triangles = new List<PPTriangle>();
				Vector3[] vertices = this._emitterMesh.vertices;
				int j = 0;
				int indexCount = this._emitterMesh.triangles.Length;
				while (j < indexCount) {
					int i1 = this._emitterMesh.triangles[j];
					int i2 = this._emitterMesh.triangles[j + 1];
					int i3 = this._emitterMesh.triangles[j + 2];
					PPTriangle item = new PPTriangle(vertices[i1], vertices[i2], vertices[i3]);
					this._triangles.Add(item);
					j += 3;
				}
				this._triangles.Sort((PPTriangle t1, PPTriangle t2) => t1.Length.CompareTo(t2.Length));
				this._curTriangleIndex = this._triangles.Count - 1;
			}
		}

		public void StopImmediately() {
			// Iterates backwards because KillParticle removes the current node from
			// _activeParticles.
			for (int i = this._activeParticles.Count - 1; i >= 0; i--) {
				this._activeParticles[i].OnDead();
				this.KillParticle(this._activeParticles[i]);
			}
			this._stopEmit = true;
			this._elapsedTime = float.PositiveInfinity;
		}

		public void StopSmoothly(float time) {
			for (int i = 0; i < this._activeParticles.Count; i++) {
				// Nodes stay active while they fade. Setting elapsed time to infinity stops new
				// emission whenever the duration is not negative.
				this._activeParticles[i].BeginSmoothKill(time);
			}
			this._stopEmit = true;
			this._elapsedTime = float.PositiveInfinity;
		}

		public void StopCustom(PPStopEvent sevent, float time) {
			for (int i = 0; i < this._activeParticles.Count; i++) {
				this._activeParticles[i].BeginKill(sevent, time);
			}
			this._stopEmit = true;
			this._elapsedTime = float.PositiveInfinity;
		}

		public void StopEmit() {
			this._stopEmit = true;
			this._elapsedTime = float.PositiveInfinity;
		}

		protected bool EmitParticles(int count) {
			// Unlike the EmitType paths, this refuses the whole request instead of clamping when
			// the pool is too small.
			if (count <= 0 || count > this._deadParticles.Count) {
				return false;
			}
			this.RebirthParticles(count);
			return true;
		}

		private void UpdateBursts(float elapsedTime) {
			for (int i = 0; i < this._burstList.Count; i++) {
				PPEmitterData.BurstEmitter burstEmitter = this._burstList[i];
				// Each burst fires once, when elapsed time reaches its Time. It is marked
				// triggered even if EmitParticles refused it for lack of free nodes.
				if (!burstEmitter.IsTriggered && elapsedTime >= burstEmitter.Time) {
					this.EmitParticles(burstEmitter.BurstCount);
					burstEmitter.IsTriggered = true;
				}
			}
		}

		public void EmitParticles(float deltaTime) {
			if (this._stopEmit || this.IsEmitTimeOver) {
				return;
			}
			this.UpdateBursts(this._elapsedTime);
			if (this._data.EmitType == PPEmitterData.EEmitType.Rate) {
				// Expected total is elapsed time times rate. For example, at 1.5 s and rate 10
				// that is 15; with 12 already emitted, 3 are emitted. Clamping to the pool leaves
				// any shortfall owed to later frames.
				int total = (int)(this._elapsedTime * this._data.Rate.GetValue(this.ElapsedTime, null));
				int count = total - this._emittedNodeCount;
				count = Mathf.Clamp(count, 0, this._deadParticles.Count);
				this.RebirthParticles(count);
				this._emittedNodeCount += count;
			} else if (this._data.EmitType == PPEmitterData.EEmitType.Burst && !this._bursted) {
				int count = Mathf.Clamp(this._data.BurstCount, 0, this._deadParticles.Count);
				this.RebirthParticles(count);
				this._bursted = true;
			} else if (this._data.EmitType == PPEmitterData.EEmitType.Distance) {
				Vector3 clientPos = this.ClientPos;
				float sqrMagnitude = (clientPos - this._lastClientPos).sqrMagnitude;
				// Compares squared lengths so no square root is needed. Each time the client moves
				// farther than Distance, Rate nodes are emitted.
				if (sqrMagnitude > this._data.Distance * this._data.Distance) {
					this._lastClientPos = clientPos;
					int count = (int)this._data.Rate.GetValue(this.ElapsedTime, null);
					count = Mathf.Clamp(count, 0, this._deadParticles.Count);
					this.RebirthParticles(count);
				}
			} else if (this._data.EmitType == PPEmitterData.EEmitType.Curve) {
				// The curve gives a target number of live nodes, and the emitter only tops up to
				// it.
				int total = (int)this._data.EmitCurve.Evaluate(this.ElapsedTime, null);
				int count = total - this._activeParticles.Count;
				count = Mathf.Clamp(count, 0, this._deadParticles.Count);
				this.RebirthParticles(count);
			} else if (this._data.EmitType == PPEmitterData.EEmitType.Script) {
				this._data.EmitFunction.Invoke(deltaTime, this);
			}
		}

		private void UpdateParticles(float deltaTime) {
			// Backward iteration keeps the loop valid if a node's update removes it from the
			// active list.
			for (int i = this._activeParticles.Count - 1; i >= 0; i--) {
				this._activeParticles[i].Update(deltaTime);
			}
		}

		public void Update(float deltaTime) {
			this._delayCheckTime += deltaTime;
			if(this._delayCheckTime >= this._data.DelayUpdate) {
				// Elapsed time advances by the unscaled step. The TimeScalar only scales the step
				// handed to emission, node updates and sub-emitters.
				this._elapsedTime += deltaTime;
				if(this._timeScalar != null) {
					deltaTime *= this._timeScalar.GetCurTimeScale(this._elapsedTime);
				}
				this.EmitParticles(deltaTime);
				this.UpdateParticles(deltaTime);
				if(this._layer.SubEmitterData.UseSubEmitters) {
					// Sub-emitters are updated only when at least one birth, collision or death
					// emitter is configured.
					if(this._layer.SubEmitterData.BirthEmitter != null || this._layer.SubEmitterData.CollisionEmitter != null || this._layer.SubEmitterData.DeathEmitter != null) {
						for(int i = 0; i < this._subEmitterList.Count; i++) {
							this._subEmitterList[i].Update(deltaTime);
						}
					}
				}
			}
		}
	}
}
