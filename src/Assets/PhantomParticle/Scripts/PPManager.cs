/*
 * Runs a particle effect built from the child PPLayer objects. Initialize gathers the active child
 * layers and gives each a PPMesh: one per material when MergeSameMesh is set, otherwise one per
 * layer. It then binds each layer's emitter to its mesh. Each frame, Update limits and scales the
 * frame time, advances every emitter and event, and deactivates the object once every emitter
 * reports EmitFinished. It then refreshes the meshes and any sub-emitter meshes. The layer,
 * emitter and mesh collections are filled by Initialize, driven by Update and the Stop methods,
 * and emptied by DestroyMesh.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

namespace PP
{
    /// <summary>
    /// ExecuteInEditMode makes Start, Update and OnDestroy run in the editor too; Update and
    /// Initialize branch on PPTools.CanUpdateInEditor to pick their behaviour.
    /// </summary>
    [ExecuteInEditMode]
    public class PhantomParticle : MonoBehaviour
    {
        public enum E3D2D
        {
            UseWith3D,
            UseWith2D
        }

        public E3D2D UseEnv;
       
		[HideInInspector]
        public string MY_VERSION = "1.0.0"; 
		
		[HideInInspector]
        public string CustomHint = string.Empty; 
		
        /// <summary>
        /// When true, layers that share a Material draw into one PPMesh stored in _meshDic; when
        /// false, each layer gets its own PPMesh in _meshList. UpdteMesh and a non-forced
        /// DestroyMesh read only the collection that matches the current value.
        /// </summary>
        public bool MergeSameMesh = true;

        public string SortingLayerName;
        public int SortingOrder;
       
        public float PlaybackTime = 1f;
        /// <summary>
        /// Multiplies the frame time passed to emitters and events in Update; Reset puts it back to
        /// 1.
        /// </summary>
        public float PlaybackTime_RunMode = 1f;
        public float Scale = 1f;
        public bool Paused;
        public bool IgnoreTimeScale = false;
        public EventData[] EventDatas;
        public AudioSource AudioSourceComp;

        /// <summary>
        /// Active child PPLayer components in transform order, rebuilt by Initialize and kept by
        /// DestroyMesh.
        /// </summary>
        protected List<PPLayer> _layers = new List<PPLayer>();
        /// <summary>
        /// Emitter of each layer that had a non-null material at Initialize, in layer order.
        /// </summary>
        protected List<PPEmitter> _emitters = new List<PPEmitter>();
        /// <summary>
        /// One PPMesh per distinct material, filled only when MergeSameMesh is true.
        /// </summary>
        protected Dictionary<Material, PPMesh> _meshDic = new Dictionary<Material, PPMesh>();
        /// <summary>
        /// One PPMesh per layer with a material, in layer order; InitializeNoMeshRebuild and
        /// InitializeNoMeshRecreate walk it by position, so that order must hold.
        /// </summary>
        protected List<PPMesh> _meshList = new List<PPMesh>();

        protected double _lastTime;
        protected double _curTime;
        public double EditorUpdateCost;
        public List<PPEmitter> Emitters
        {
          get { return _emitters; }
        }

        public Dictionary<Material, PPMesh> MeshDic
        {
            get { return _meshDic; }
        }

        public List<PPMesh> MeshList
        {
            get { return _meshList; }
        }

        public List<PPLayer> Layers
        {
            get { return _layers; }
        }

        public bool Initialized
        {
            // True only with at least one layer and one emitter. An effect whose layers all lack
            // materials stays uninitialized, so CloneSubEmitters re-runs Initialize on every call.
            get { return _layers.Count != 0 && _emitters.Count != 0; }
        }

        /// <summary>
        /// Recreate PPEmitters and return it, can be used as a template for birth,collision,death emitters
        /// </summary>        
        public List<PPEmitter> CloneSubEmitters()
        {
            if (!Initialized)
                Initialize();
            List<PPEmitter> particleEmitters = new List<PPEmitter>();
            for (int i = 0; i < _emitters.Count; i++)
            {
                // Each clone shares the source emitter's layer and PPMesh, so its particles render
                // into the same meshes. IsSubEmitter is set before Initialize so that Initialize
                // sees it, and set again afterwards.
                PPEmitter particleEmitter = new PPEmitter();
                particleEmitter.IsSubEmitter = true;
                particleEmitter.Initialize(
                    _emitters[i].Layer,
                    _emitters[i].ParticleMesh);
                particleEmitter.IsSubEmitter = true;
                particleEmitters.Add(particleEmitter);
            }


            return particleEmitters;
        }

        public PPLayer GetLayer(string layerName)
        {
            for (int i = 0; i < _layers.Count; i++)
            {
                // Compares GameObject names; with duplicate names the first layer in transform
                // order wins, and no match returns null.
                if (_layers[i].name == layerName)
                    return _layers[i];
            }
            return null;
        }

        public void Reset()
        {
            // The object may have been deactivated by _Update once every emitter finished, so it
            // is switched back on first. At runtime Initialize returns early if already
            // initialized, so the existing emitters are restarted rather than rebuilt.
            gameObject.SetActive(true);
            Initialize();
            if (this.EventDatas != null)
            {
                for (int i = 0; i < EventDatas.Length; i++)
                {
                    EventDatas[i].Reset();
                }
            }
            for (int i = 0; i < _emitters.Count; i++)
            {
                _emitters[i].Start();
            }
            PlaybackTime_RunMode = 1f;
        }

        /// <summary>
        /// Halts emitters at once and also stops every event, whereas StopEmit and both StopCustom
        /// overloads leave EventDatas running.
        /// </summary>
        public void Stop()
        {
            for (int i = 0; i < _emitters.Count; i++)
            {
                _emitters[i].StopImmediately();
            }
            if (EventDatas != null)
            for (int i = 0; i < EventDatas.Length; i++)
            {
                EventDatas[i].Stop();
            }
        }

        public void StopSmoothly(float fadetime = 0.5f)
        {
            for (int i = 0; i < _emitters.Count; i++)
            {
                // Each emitter receives the same fade time, 0.5 seconds by default.
                _emitters[i].StopSmoothly(fadetime);
            }
            if (EventDatas != null)
            for (int i = 0; i < EventDatas.Length; i++)
            {
                EventDatas[i].Stop();
            }
        }

        public void StopCustom(PPStopEvent sevent, float time)
        {    
            for (int i = 0; i < _emitters.Count; i++)
            {
                _emitters[i].StopCustom(sevent,time);
            }
        }

        /// <summary>
        /// let emitter stop emitting
        /// </summary>
        public void StopEmit()
        {
            for (int i = 0; i < _emitters.Count; i++)
            {
                _emitters[i].StopEmit();
            }
        }

        public void StopCustom(UnityEngine.Events.UnityAction <float,PPNode> action,float time)
        {
            // A single PPStopEvent wraps the callback and is shared by every emitter, so the
            // action fires for nodes from all of them.
            PPStopEvent sevent = new PPStopEvent();
            sevent.AddListener(action);
            for (int i = 0; i < _emitters.Count; i++)
            {
                _emitters[i].StopCustom(sevent, time);
            }
        }


        void Start()
        {
            // Sets the effect up when play begins; at runtime this is a no-op if the effect is
            // already initialized.
            this.Initialize();
        }

        void _Update(float deltaTime)
        {
            // With no emitters the flag stays true, so an effect without emitters deactivates
            // itself on its first update.
            bool allFinished = true;
            for (int i = 0; i < _emitters.Count; i++)
            {
                _emitters[i].Update(deltaTime);
                if (!_emitters[i].EmitFinished)
                    allFinished = false;
            }

            if (allFinished)
                gameObject.SetActive(false);

            // Meshes are still refreshed in the same call even when the object was just
            // deactivated.
            this.UpdteMesh();
        }

        public void UpdteMesh()
        {
            if (MergeSameMesh)
            {
                foreach (var item in _meshDic)
                {
                    item.Value.Update();
                }
            }
            else
            {
                for (int i = 0; i < _meshList.Count; i++)
                {
                    _meshList[i].Update();
                }
            }
            for (int i = 0; i < _layers.Count; i++)
            {
                // Each sub-emitter slot is refreshed only when UseSubEmitters is set and that slot
                // is assigned; the three slots are checked independently.
                if(_layers[i].SubEmitterData.UseSubEmitters && _layers[i].SubEmitterData.BirthEmitter!=null)
                {
                    _layers[i].SubEmitterData.BirthEmitter.UpdteMesh();
                }
                if (_layers[i].SubEmitterData.UseSubEmitters && _layers[i].SubEmitterData.CollisionEmitter != null)
                {
                    _layers[i].SubEmitterData.CollisionEmitter.UpdteMesh();
                }
                if (_layers[i].SubEmitterData.UseSubEmitters && _layers[i].SubEmitterData.DeathEmitter != null)
                {
                    _layers[i].SubEmitterData.DeathEmitter.UpdteMesh();
                }
            }

        }

        //clean mesh prepare for pool
        public void DestroyMesh(bool force = false)
        {
            // A non-forced call destroys only the collection selected by MergeSameMesh; forcing
            // destroys both, covering a MergeSameMesh change since Initialize.
            if (!force)
            {
                if (MergeSameMesh)
                {
                    foreach (var item in _meshDic)
                    {
                        item.Value.Destroy();
                    }
                    _meshDic.Clear();
                }
                else
                {
                    for (int i = 0; i < _meshList.Count; i++)
                    {
                        _meshList[i].Destroy();
                    }
                    _meshList.Clear();
                }
            }
            else
            {
                foreach (var item in _meshDic)
                {
                    item.Value.Destroy();
                }
                _meshDic.Clear();

                for (int i = 0; i < _meshList.Count; i++)
                {
                    _meshList[i].Destroy();
                }
                _meshList.Clear();
            }

            for (int i = 0; i < _layers.Count; i++)
            {
                if (_layers[i] != null)
                    _layers[i].DestroySubEmitters();
            }
            // _layers is kept, but with _emitters empty Initialized becomes false, so the next
            // Initialize rebuilds everything.
            _emitters.Clear();

        }

        void OnDestroy()
        {
            // Releases the generated meshes when the component is destroyed, taking the non-forced
            // path.
            this.DestroyMesh();
        }

        public void Update()
        {
            // In the branch where CanUpdateInEditor returns true, this Update does nothing.
            if (PPTools.CanUpdateInEditor(gameObject))
            {
                return;
            }
            var deltaTime = Time.deltaTime;

            if (IgnoreTimeScale)
            {
                deltaTime = Time.unscaledDeltaTime;
            }
            //In case of loading scene or snapping when HighFPS(60)
            if (deltaTime > 0.1f)
            {
                deltaTime = 0.0333f;
            }

            // With PlaybackTime_RunMode 0.5, a limited 0.0333 s frame advances emitters and events
            // by 0.01665 s.
            this._Update(deltaTime * this.PlaybackTime_RunMode);
            if(EventDatas!=null)
            for (int i = 0; i < EventDatas.Length; i++)
			{
                EventDatas[i].Update(deltaTime * this.PlaybackTime_RunMode);
            }
        }

        public List<PPLayer> GetMyLayers()
        {
            // Unlike Initialize, this includes inactive children and changes no state.
            List<PPLayer> layers = new List<PPLayer>();
            foreach (Transform child in transform)
            {
                PPLayer layer = child.GetComponent<PPLayer>();
                if (layer != null)
                    layers.Add(layer);
            }
            return layers;
        }

        //replace mesh with cached
        public void InitializeNoMeshRebuild()
        {
            // Keeps the existing PPMesh objects and calls InitializeNoRebuid on them, then rebinds
            // emitters. It relies on the layers and their materials being unchanged since
            // Initialize.
            if (MergeSameMesh)
            {
                foreach (var item in this.MeshDic)
                {
                    item.Value.InitializeNoRebuid();
                }
            }
            else
            {
                for (int i = 0; i < _meshList.Count; i++)
                {
                    _meshList[i].InitializeNoRebuid();
                }
            }

            // Counts only layers with a material, matching the order Initialize used to fill
            // _meshList; a layer that has gained a material since then would shift every later
            // index.
            int meshIndex = 0;
            for (int i = 0; i < _layers.Count; i++)
            {
                Material mat = _layers[i].Mat;
                if (mat == null)
                {
                    Debug.LogError("PPLayer's material can't be null.", _layers[i].gameObject);
                    continue;
                }
                _layers[i].Manager = this;
                if (MergeSameMesh)
                {
                    if (_meshDic.ContainsKey(mat))
                        _layers[i].Emitter.Initialize(
                        _layers[i],
                        _meshDic[mat]);
                    else
                        Debug.LogError("material changed since Initialize:" + mat.name, _layers[i].gameObject);
                }
                else
                {
                    _layers[i].Emitter.Initialize(
                        _layers[i],
                        _meshList[meshIndex++]);
                }
            }

           
        }
        public void InitializeNoMeshRecreate()
        {
            // Does nothing while the object is inactive in the hierarchy.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (MergeSameMesh)
            {
                foreach (var item in this.MeshDic)
                {
                    item.Value.Initialize();
                }
            }
            else
            {
                for (int i = 0; i < _meshList.Count; i++)
                {
                    _meshList[i].Initialize();
                }
            }

            int meshIndex = 0;
            for (int i = 0; i < _layers.Count; i++)
            {
                Material mat = _layers[i].Mat;
                if (mat == null)
                {
                    Debug.LogError("PPLayer's material can't be null.", _layers[i].gameObject);
                    continue;
                }
                _layers[i].Manager = this;
                if (MergeSameMesh)
                {
                    if (_meshDic.ContainsKey(mat))
                        _layers[i].Emitter.Initialize(
                        _layers[i],
                        _meshDic[mat]);
                    else
                        Debug.Log(
                            "material lost:"+
                            mat.name+
                            " this bug only happens in editor mode, we will fix it soon.");
                }
                else
                {
                    _layers[i].Emitter.Initialize(
                        _layers[i],
                        _meshList[meshIndex++]);
                }
            }
        }

        /// <summary>
        /// Initialize all PPEmitters
        /// </summary>
        /// <param name="force">if true,force Reinitialization</param>
        public void Initialize(bool force = false)
        {
            // In the CanUpdateInEditor branch the meshes are always destroyed and rebuilt,
            // whatever the Initialized state. Otherwise the call returns early unless force is
            // set.
            if (PPTools.CanUpdateInEditor(gameObject))
            {
                this.DestroyMesh();
                Paused = false;
            }
            else
            {
                if (Initialized && !force)
                    return;
            }

            if (EventDatas!=null && EventDatas.Length>0)
            {
                foreach (EventData item in EventDatas)
                {
                    // Events are initialized before layers, so they run even when the vertex check
                    // below returns early.
                    item.Initialize(this);
                }
            }

            _layers.Clear();
            foreach (Transform child in this.transform)
            {
                PPLayer layer = child.GetComponent<PPLayer>();
                // Inactive children are skipped entirely and never have Initialize called.
                if (layer != null && layer.gameObject.activeSelf)
                {
                    _layers.Add(layer);
					layer.Initialize();
                }
            }

            

            if (PPTools.CanUpdateInEditor(gameObject))
            {
                for (int i = 0; i < _layers.Count; i++)
                {

                    _layers[i].MeshVerticesCost = PPTools.CalculateVertsNeeded(_layers[i]);

                    // The check returns before meshes and emitters are rebuilt. In this branch
                    // DestroyMesh has already emptied them, so the effect is left with no
                    // emitters.
                    if (_layers[i].MeshVerticesCost > 65000)
                    {
                        Debug.LogError(PPLOC.STR("Error_VerticesExceed"), gameObject);
                        return;
                    }

                }
            }

            _emitters.Clear();
            _meshDic.Clear();
            _meshList.Clear();
            for (int i = 0; i < _layers.Count; i++)
            {
                
                Material mat = _layers[i].Mat;
                if (mat == null)
                {                    
                    continue;
                }
				// The queue is reset from the shader before adding Depth, so repeated calls do not
				// accumulate. For example, shader queue 3000 and Depth 2 gives 3002. Layers
				// sharing a material write the same field, so the last such layer's Depth wins.
				mat.renderQueue = mat.shader.renderQueue;
				mat.renderQueue+= _layers[i].Depth;

                if (MergeSameMesh)
                {
                    // The first layer with a given material creates the PPMesh, passing itself;
                    // later layers with that material reuse it.
                    if (!_meshDic.ContainsKey(mat))
                    {
                        _meshDic[mat] = new PPMesh(mat, gameObject.layer,this,_layers[i]);
                        _meshDic[mat].Initialize();
                    }
                    _layers[i].Emitter.Initialize(
                       _layers[i],
                       _meshDic[mat]);
                    _layers[i].Manager = this;
                }
                else
                {
                    PPMesh mesh = new PPMesh(mat, gameObject.layer, this,_layers[i]);
                    mesh.Initialize();
                    _meshList.Add(mesh);
                    _layers[i].Emitter.Initialize(
                        _layers[i],
                        mesh);
                }

                // Emitters of layers with a null material are never added, so _emitters can be
                // shorter than _layers.
                _emitters.Add(_layers[i].Emitter);
            }
        }
    }
}
