/*
 * Holds the settings of one particle modifier and builds the matching modifier object. Type picks
 * one of the listed kinds and CreateInstance maps it to its class. The fields sit in groups headed
 * by the kind that reads them, with defaults set inline. Most values are DFloat, so each can be a
 * constant, a random value between two constants, or a curve over time.
 */
namespace PP
{
    using System;
    using UnityEngine;

    // What a layer's modifier does to its nodes every frame; CreateInstance makes the modifier of its Type.
    [Serializable]
    public class NodeModifierData
    {
        // the bit order of PPTools.DisableModifierByMask and PPNode.DisableModifier
        public enum EType
        {
            /// <summary>
            /// Values run from Rotation 0 to Custom 13. Unity stores the Type field as this number,
            /// so inserting or moving a member changes what saved layers and bit masks select.
            /// </summary>
            Rotation,
            Scale,
            UV,
            Color,
            Gravity,
            Bomb,
            Turbulence,
            Vortex,
            Drag,
            Acceleration,
            Velocity,
            AdvanceShader,
            TimeScalar,
            Custom
        }

        public enum EGravityType
        {
            Planar,
            Spherical,
            Texture,
            SkinnedMesh
        }

        /// <summary>
        /// Shared by GravityMode and VortexMode.
        /// </summary>
        public enum EForceMode
        {
            ApplyToVelocity,
            ApplyToPosition
        }

        public enum EUVChangeType
        {
            TextureSheet,
            SingleImage,
            Scroll,
            Scale
        }

        public enum EBombType
        {
            Spherical,
            Planar,
            Cylindrical
        }

        public enum EBombDecayType
        {
            Constant,
            Linear,
            Exponential
        }

        public EType Type;
        public bool IsEnabled = true;

        //rotation: degrees per second, or the rotation added over life (curve)
        public DFloat RotationAdd = new DFloat(90f, -1f, PPCurve.ELimitType.EN11);

        //scale: added per second, or the factor of the start scale over life (curve)
        public DFloat ScaleXAdd = new DFloat(1f, -1f, PPCurve.ELimitType.EN11);
        /// <summary>
        /// Both scale axes start as a constant 1. As curves they span the node's life, and the
        /// height is clamped to [-1,1] before being multiplied by 1, so a curve height of -0.5
        /// yields -0.5.
        /// </summary>
        public DFloat ScaleYAdd = new DFloat(1f, -1f, PPCurve.ELimitType.EN11);
        public bool ScaleUniformly = true;

        //colour: the start colour is multiplied by it over life
        public DColor ColorAdd = new DColor(Color.white, -1f);

        //uv
        public EUVChangeType UVChangeType = EUVChangeType.TextureSheet;
        public Vector2 UVStart = Vector2.zero;
        public Vector2 UVDimensions = Vector2.one;
        public int XTile = 1;
        public int YTile = 1;
        public DFloat UVFrame = new DFloat(0f, -1f, PPCurve.ELimitType.E01);
        public float UVLoopTime = -1f;//below 0: the node's life
        public bool UVRandomStart;
        public bool UVSingleRow;
        public DFloat UVScrollXSpeed = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat UVScrollYSpeed = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat UVScaleXSpeed = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat UVScaleYSpeed = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);

        //gravity
        public EGravityType GravityType = EGravityType.Planar;
        /// <summary>
        /// Like most DFloats here, this is built with curve time -1 and EN11, so as a curve it
        /// spans the node's life. For example, a node with a life of 2 s at age 1 s reads the curve
        /// at 0.5, clamps the height to [-1,1] and multiplies it by 1.
        /// </summary>
        public DFloat GravityMagnitude = new DFloat(1f, -1f, PPCurve.ELimitType.EN11);
        public DVector3 GravityPlanarDir = new DVector3(Vector3.down, -1f);
        public Transform GravityGoal;
        public EForceMode GravityMode = EForceMode.ApplyToVelocity;
        public PPTextureShape GravityTexture;
        public bool GravityUniformly;
        public SkinnedMeshRenderer GravitySkinnedMesh;
        public int GravityRandomSmooth = 1;
        public float GravityDelay;

        //bomb
        public EBombType BombType = EBombType.Spherical;
        public EBombDecayType BombDecayType = EBombDecayType.Constant;
        /// <summary>
        /// Unlike the other DFloats here, its curve spans 1 second rather than the node's life.
        /// Since it does not loop, it holds the curve's last height after that: t = 2.5 s reads the
        /// curve at 1.
        /// </summary>
        public DFloat BombMagnitude = new DFloat(1f, 1f, PPCurve.ELimitType.EN11);
        public Vector3 BombDir = Vector3.up;
        public float BombDecay = 1f;

        //turbulence
        public DFloat TurbulenceMagnitude = new DFloat(1f, -1f, PPCurve.ELimitType.EN11);
        public DVector3 TurbulenceForce = new DVector3(Vector3.one, -1f);
        public float TurbulenceAttenuation;

        //vortex
        public DFloat VortexMagnitude = new DFloat(1f, -1f, PPCurve.ELimitType.EN11);
        public Vector3 VortexDir = Vector3.up;
        public bool VortexRandomDir;
        public float VortexAttenuation;
        public EForceMode VortexMode = EForceMode.ApplyToVelocity;
        public bool FixTrack;

        //drag
        public DFloat DragMagnitude = new DFloat(1f, -1f, PPCurve.ELimitType.EN11);
        public bool DragInDirection;
        public Vector3 DragDirection = Vector3.up;
        public float DragAttenuation;

        //acceleration: along the velocity
        public DFloat Acceleration = new DFloat(1f, -1f, PPCurve.ELimitType.EN11);

        //velocity
        public DVector3 Velocity = new DVector3(Vector3.up, -1f);

        //advance shader
        public bool ApplyTimeToShader = true;
        /// <summary>
        /// All seven start at 0, and their curves take that 0 as MaxValue, so a curve yields 0 at
        /// every height until MaxValue is raised. The same holds for UVFrame and the UV scroll and
        /// scale speeds.
        /// </summary>
        public DFloat ShaderParam1 = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat ShaderParam2 = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat ShaderParam3 = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat ShaderParam4 = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat ShaderParam5 = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat ShaderParam6 = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);
        public DFloat ShaderParam7 = new DFloat(0f, -1f, PPCurve.ELimitType.EN11);

        //time scalar: the emitter's time scale over its elapsed time
        public PPCurve TimeScaleCurve = new PPCurve(1f, PPCurve.ELimitType.E01, 1f, false);

        /// <summary>
        /// Each call returns a new modifier built from this data, with one class per listed type.
        /// </summary>
        public NodeModifier CreateInstance()
        {
            switch (Type)
            {
                case EType.Rotation: return new RotationModifier(this);
                case EType.Scale: return new ScaleModifier(this);
                case EType.UV: return new UVModifier(this);
                case EType.Color: return new ColorModifier(this);
                case EType.Gravity: return new GravityModifier(this);
                case EType.Bomb: return new BombModifier(this);
                case EType.Turbulence: return new TurbulenceModifier(this);
                case EType.Vortex: return new VortexModifier(this);
                case EType.Drag: return new DragModifier(this);
                case EType.Acceleration: return new AccelerationModifier(this);
                case EType.Velocity: return new VelocityModifier(this);
                case EType.AdvanceShader: return new AdvanceShaderModifier(this);
                // TimeScaleCurve spans 1 second without looping, and its height is clamped to
                // [0,1] and multiplied by 1. The scale therefore cannot exceed 1 unless MaxValue
                // is raised, and after 1 s it holds the last height; the default flat curve yields
                // 1 throughout.
                case EType.TimeScalar: return new TimeScalar(this);
                // Custom, and any value outside the listed members, builds a CustomModifier.
                default: return new CustomModifier(this);
            }
        }
    }
}
