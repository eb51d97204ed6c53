/*
 * Serializable settings for one particle layer: how and where particles are emitted, how they are
 * drawn, and which other particle systems start on birth, collision or death. The classes only
 * hold data, with field initializers as defaults; the one method, CreateInstance, turns the chosen
 * renderer type into a renderer object built from this same data. Fields are grouped by the enum
 * value they go with, and nothing here checks that a group matches the chosen mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace PP
{
	#region emitter
	/// <summary>
	/// Unity stores edited values of this class with the component that owns it, so the
	/// initializers below apply only to newly created instances.
	/// </summary>
	[Serializable]
	public class PPEmitterData
	{
		public enum EEmitType
		{
			Rate,
			Burst,
			Distance,			
			Curve,
			Script
		}
		public enum EEmitShape
		{
			Point,
			Box,
			Sphere,
			HemiSphere,
			Circle,
			Line,
			Texture,
			SkinnedMeshRenderer,
			Cone
		}

		/// <summary>
		/// No initializer, so a new emitter uses Rate, the first enum member (value 0).
		/// </summary>
		public EEmitType EmitType;
		public int BurstCount = 1;
		public float DelayUpdate = 0;
		public PPCurve EmitCurve = new PPCurve(1f,PPCurve.ELimitType.E01, 10,false);
		public float Distance = 1;//only for EEmitType.Distance
		public PPEmitEvent EmitFunction;//only for EEmitType.Script
		public float Duration = -1f;
		public int MaxParticles = 10;

		public DFloat ParticleLife = new DFloat(1f,1f,PPCurve.ELimitType.E01);
		public DFloat Rate = new DFloat(10f,1f,PPCurve.ELimitType.E01);

		//burst emitter
		[Serializable]
		public class BurstEmitter
		{
			public float Time=0f;
			public int BurstCount=1;
			public bool IsTriggered=false;
		}
		
		/// <summary>
		/// Starts as an empty list rather than null, so code can loop over it without a null check.
		/// </summary>
		public List<BurstEmitter> BurstEmitters = new List<BurstEmitter>();
		
		//spawn shape
		public EEmitShape Shape = EEmitShape.Point;
		public DVector3 ShapeOffset = new DVector3(Vector3.zero,1f);
		public DVector3 BoxSize = new DVector3(Vector3.one * 5f,1f);
		public DFloat SphereRadius = new DFloat(1f,1f,PPCurve.ELimitType.E01);
		public bool EmitUniformly = false;
        public DVector3 HemiSphereDir = new DVector3(Vector3.up,1f);
        public DFloat HemiSphereRadius = new DFloat(1f,1f,PPCurve.ELimitType.E01);
		public int RandomSmooth = 1;
    
        public DVector3 CircleDir = new DVector3(Vector3.up,1f);
        public DFloat CircleRadius = new DFloat(1f,1f,PPCurve.ELimitType.E01);

        public DVector3 LineRay = new DVector3(Vector3.left,1f);
        /// <summary>
        /// TextureShape and SkinnedMesh have no initializer and stay null until assigned in the
        /// inspector or by code.
        /// </summary>
        public PPTextureShape TextureShape;
        public SkinnedMeshRenderer SkinnedMesh;
    }
	#endregion

	#region renderer
	[Serializable]
	public class PPRendererData
	{
		public enum EType
		{
			Sprite,
			CustomMesh,
			RibbonTrail,
			ShrinkTrail,
			Rope,
			Cone
		}

        public enum EPivot
        {
            TopLeft,
            TopCenter,
            TopRight,
            LeftCenter,
            Center,
            RightCenter,
            BottomLeft,
            BottomCenter,
            BottomRight,
            Custom
        }

       public  enum EUVStretch
        {
            Vertical,
            Horizontal
        }
		
		public enum ESpriteType
        {
            XZ,
            Billboard,
            BillboardSelf
        }

		/// <summary>
		/// Defaults to Sprite, the first member, because the field has no initializer.
		/// </summary>
		public EType Type;

        //Sprtie
        public ESpriteType SpriteType = ESpriteType.Billboard;
        public EPivot SpritePivot = EPivot.Center;
        public Vector2 CustomPivot = Vector2.zero;
        public Vector3 SpriteNormal = Vector3.up;
        public DFloat SpriteWidth = new DFloat(1f,1f,PPCurve.ELimitType.EN11);
        public DFloat SpriteHeight = new DFloat(1f,1f,PPCurve.ELimitType.EN11);
        public bool SpriteAlongDirection = true;
		public EUVStretch SpriteUVStretch = EUVStretch.Vertical;


		public Mesh CustomMesh;
        public Vector3 CustomMeshRotationAxis = Vector3.up;
        public DFloat CustomMeshScale = new DFloat(1f,1f,PPCurve.ELimitType.EN11);
        public bool CustomMeshInheritDirection;
        public bool CustomMeshInheritRotation;

		public int RibbonTrailMaxElement = 10;        
		public DFloat RibbonTrailElementWidth = new DFloat(1f,-1f,PPCurve.ELimitType.EN11);
		public DFloat RibbonTrailLen = new DFloat(8f,1f,PPCurve.ELimitType.EN11);
        public bool RibbonTrailSyncToClient;
		public bool RibbonTrailControlElement;//Provide curve to control the detail element count
        public PPCurve RibbonTrailSwing = new PPCurve(0.4f, PPCurve.ELimitType.EN11, 2f,true);
		public PPCurve RibbonTrailWidthAdd = new PPCurve(-1f,PPCurve.ELimitType.E01, 1f, false);
        /// <summary>
        /// Each Gradient field is created up front, so a new instance never holds a null gradient.
        /// </summary>
        public Gradient RibbonTrailGradient = new Gradient();
		
        public DFloat ShrinkTrailMaxElement = new DFloat(10f, 1f, PPCurve.ELimitType.EN11);
        public int ShrinkTrailGranularity = 20;
		public float ShrinkTrailFPS = 60f;
        public DFloat ShrinkTrailWidth = new DFloat(1f, 1f, PPCurve.ELimitType.EN11);
        public bool ShrinkTrailFaceCamera = true;
        public Vector3 ShrinkTrailNormal = Vector3.up;
		public bool ShrinkTrailControlElement;
		public PPCurve ShrinkTrailWidthAdjust = new PPCurve(-1f, PPCurve.ELimitType.E01, 1f, false);
        public Gradient ShrinkTrailGradient = new Gradient();
		
        public int RopeElementCount = 10;
        public DFloat RopeWidth = new DFloat(1f, 1f, PPCurve.ELimitType.EN11);
		public DFloat RopeLength = new DFloat(8f,1f,PPCurve.ELimitType.EN11);
        public DVector3 RopeNormal = new DVector3(Vector3.left,1f);
        //fix start and end point
        public bool RopeFixEndElement;
        public bool RopeFixStartElement;
        // control rope's shape
        public bool RopeControlElement;
        public PPCurve RopeSwing = new PPCurve(1f, PPCurve.ELimitType.EN11, 5f, true);
        public PPCurve RopeSwingAdjust = new PPCurve(-1f, PPCurve.ELimitType.E01, 1f, false);
        public PPCurve RopeOffsetAdjust = new PPCurve(-1f, PPCurve.ELimitType.E01, 1f, false);
        /// <summary>
        /// Members take implicit values Swing = 0 and Noise = 1, and RopeType below defaults to
        /// Swing.
        /// </summary>
        public enum ERopeType
        {
			// 0 swing 1 noise
            Swing,
            Noise
        }
        public ERopeType RopeType;
        public DFloat RopeNoiseFPS = new DFloat(15f, 1f, PPCurve.ELimitType.EN11);
        public DFloat RopeWaveSpeed = new DFloat(2f, 1f, PPCurve.ELimitType.EN11);
        public DFloat RopeAmplitude = new DFloat(1f,-1f,PPCurve.ELimitType.EN11);
        public PPCurve RopeWidthAdjust = new PPCurve(-1f, PPCurve.ELimitType.E01, 1f, false);
        public Gradient RopeGradient = new Gradient();        
        public DVector2 ConeSize = new DVector2(new Vector2(1.0f,3.0f),1f);
        public DVector3 ConeDirection = new DVector3(Vector3.up,1f);     
        public int ConeSegment = 12;
        public bool ConeInheritDirection;
        public DFloat ConeAngle = new DFloat(45f,-1f,PPCurve.ELimitType.EN11);
		
		/// <summary>
		/// Tests Type against the six EType values in turn and passes this data object to the
		/// matching renderer, so the renderer reads its settings from these fields. Every declared
		/// member has a branch, so null comes back only for a Type outside the enum, such as one
		/// cast from an out-of-range int. Being virtual, a subclass can map types to other
		/// renderers.
		/// </summary>
		public virtual PPRenderer CreateInstance()
		{
			if (this.Type == EType.Sprite)
				return new PPSpriteRenderer(this);
			if (this.Type == EType.CustomMesh)
				return new PPCustomMeshRenderer(this);
			if (this.Type == EType.ShrinkTrail)
				return new PPShrinkTrailRenderer(this);
			if (this.Type == EType.RibbonTrail)
				return new PPRibbonTrailRenderer(this);
			if (this.Type == EType.Rope)
				return new PPRopeRenderer(this);
			if (this.Type == EType.Cone)
				return new PPConeRenderer(this);
			return null;
		}
		
	}
	#endregion


	#region sub emitter
	/// <summary>
	/// UseSubEmitters starts false; PPLayer.DestroySubEmitters checks it first and does nothing
	/// while it is off, even when emitters are assigned.
	/// </summary>
	[Serializable]
	public class PPSubEmitterData
	{		
		public bool UseSubEmitters = false;
		public PhantomParticle BirthEmitter;
		public EStopType BirthEmitterStopType;
		public PPStopEvent BirthEmitterStopEvent;
		public bool LookToParentVelocity = true;
		public float BirthEmitterStopDuration =1;
		public PhantomParticle CollisionEmitter;
		public bool LookAtCollisionDir = true;
		public PhantomParticle DeathEmitter;
	}
	#endregion
   
    
}
