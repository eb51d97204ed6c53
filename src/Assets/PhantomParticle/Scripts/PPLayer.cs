/*
 * A MonoBehaviour holding one particle layer's settings: material, emitter, initializer and
 * modifier arrays, renderer, sub-emitters and collision data. It finds two links on demand and
 * caches them: a PhantomParticle on the parent object, taken as the manager, and the first scene
 * camera whose culling mask includes this object's layer. Start calls Initialize once, which gives
 * the collision data the layer's position at that moment. The file also declares serializable
 * event types and CollideParam, which carries the objects, position and direction of a collision
 * to listeners.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PP
{    
    public class PPLayer : MonoBehaviour
    {
        public enum ESimulationSpace
        {
            Local,
            World,
        }
        /// <summary>
        /// A new layer simulates in world space unless this is changed.
        /// </summary>
        public ESimulationSpace SimulationSpace = ESimulationSpace.World;
        public int MeshVerticesCost = 0;

        public Material Mat;
        public int Depth = 0;
        public PPEmitterData EmitterData = new PPEmitterData();
        /// <summary>
        /// Both arrays start empty rather than null, so the lookup loops below run zero times on a
        /// new layer.
        /// </summary>
        public NodeInitializerData[] Initializers = new NodeInitializerData[0];
        public NodeModifierData[] Modifiers = new NodeModifierData[0];
        public PPRendererData RendererData = new PPRendererData();
        public PPSubEmitterData SubEmitterData = new PPSubEmitterData();
        public PPCollisionData CollisionData = new PPCollisionData();

        protected double _lastTime;
        protected double _curTime;
        public double EditorUpdateCost;

        protected PPEmitter _emitter = new PPEmitter();
        public PPEmitter Emitter
        {
            set { _emitter = value; }
            get { return _emitter; }
        }

        protected PhantomParticle _manager;
        public PhantomParticle Manager
        {
            set { _manager = value; }
            // The cached manager is used while it is non-null; UnityEngine.Object equality also
            // treats a destroyed component as null, which triggers a new lookup. With no parent,
            // or a parent without PhantomParticle, the result stays null and the lookup runs again
            // on every get.
            get
            {
                if (_manager == null)
                {
                    //assume its parent is manager
                    _manager = this.transform.parent == null ? null : this.transform.parent.GetComponent<PhantomParticle>();                    
                }                
                return _manager;
            }
        }


        /// <summary>
        /// Linear scan that returns the first entry of the given type, so a later duplicate is
        /// never returned; null when no entry has that type. GetModifier works the same way on
        /// Modifiers.
        /// </summary>
        public NodeInitializerData GetInitializer(NodeInitializerData.EType type)
        {
            for (int i = 0; i < Initializers.Length; i++)
            {
                if (Initializers[i].Type == type)
                    return Initializers[i];
            }
            return null;
        }

        public NodeModifierData GetModifier(NodeModifierData.EType type)
        {
            for (int i = 0; i < Modifiers.Length; i++)
            {
                if (Modifiers[i].Type == type)
                    return Modifiers[i];
            }
            return null;
        }

        /// <summary>
        /// Calls DestroyMesh only on sub-emitters that are assigned and only while UseSubEmitters
        /// is on; references are left in place.
        /// </summary>
        public void DestroySubEmitters()
        {
            if (!SubEmitterData.UseSubEmitters)
                return;
            if (SubEmitterData.BirthEmitter != null)
                SubEmitterData.BirthEmitter.DestroyMesh();
            if (SubEmitterData.CollisionEmitter != null)
                SubEmitterData.CollisionEmitter.DestroyMesh();
            if (SubEmitterData.DeathEmitter != null)
                SubEmitterData.DeathEmitter.DestroyMesh();
        }

        protected Camera _camera;
        public Camera MyCamera
        {
            set { _camera = value; }
            // Looks again when the cached camera is missing, destroyed, inactive in the hierarchy
            // or disabled. If FindMyCamera finds no match, _camera keeps its old value, so the
            // getter can still return that unusable camera or null.
            get
            {
                if (_camera == null ||
                    !_camera.gameObject.activeInHierarchy ||
                    !_camera.enabled
                    )
                    FindMyCamera();
                return _camera;
            }
        }


        public void FindMyCamera()
        {
            // Turns the layer index into a mask bit, e.g. layer 8 gives 1 << 8 = 256; a camera
            // matches when bit 8 is set in its culling mask. The first match in the order
            // FindObjectsOfType returns wins.
            int layer = 1<<this.gameObject.layer;
            foreach( Camera cam in FindObjectsOfType(typeof(Camera)) as Camera[])
            {
                if ((cam.cullingMask & layer) != 0)
                {
                    _camera = cam;
                    return;
                }                               
            } 
            Debug.LogError("can't find camera in the scene, please check!!",this.gameObject);            
        }
       
        void Start()
        {
            this.Initialize();

            
        }

        /// <summary>
        /// Passes the position at the time of the call; Start calls this once, and any later call
        /// passes the position at that time.
        /// </summary>
        public void Initialize()
        {
            CollisionData.Initialize(
                this.transform.position);
        }

        public void Update()
        {

        }

        void OnDrawGizmosSelected()
        {
            
        }
    }

	#region emit event
	/// <summary>
	/// Non-generic subclasses of UnityEvent are declared so Unity can serialize them as fields and
	/// show their listeners in the inspector.
	/// </summary>
	[Serializable]
	public class PPStopEvent : UnityEngine.Events.UnityEvent<float, PPNode> {};
	[Serializable]
	public class PPEmitEvent : UnityEngine.Events.UnityEvent<float, PPEmitter> {};
	#endregion

    public static class PPConfig
    {
        public static bool PlaySound = true;
        public static float SoundVolume = 1f;
    }

    public class CollideParam
    {
        protected GameObject _collideObject;
        protected Vector3 _collidePos;
        protected Vector3 _direction;
        protected Vector3 _collideNormal;
        protected PPNode _node;
        protected int _collideCount;
        protected GameObject _nodeObj;

        /// <summary>
        /// sender is the object of the particle node and becomes NodeObj, while obj is the object
        /// that was hit and becomes CollideObject.
        /// </summary>
        public CollideParam(GameObject sender, GameObject obj, Vector3 pos, Vector3 dir, Vector3 normal, PPNode node, int collideCount)
        {
            _nodeObj = sender;
            _collideObject = obj;
            _collidePos = pos;
            _direction = dir;
            _node = node;
            _collideCount = collideCount;
            _collideNormal = normal;
        }

        public GameObject CollideObject
        {
            set { _collideObject = value; }
            get { return _collideObject; }
        }

        public Vector3 CollidePos
        {
            set { _collidePos = value; }
            get { return _collidePos; }
        }

        public Vector3 CollideDir
        {
            get { return _direction; }
        }

        public GameObject NodeObj
        {
            get { return _nodeObj; }
        }
    }

	[Serializable]
	public class PPCollisionEvent : UnityEngine.Events.UnityEvent<CollideParam> {};
}
