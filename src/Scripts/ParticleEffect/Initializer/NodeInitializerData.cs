/*
 * Keeps the serialized settings of one node initializer. A single object carries the fields for
 * every kind, grouped by kind. CreateInstance chooses the initializer class from Type and hands
 * this whole object to it.
 */
using UnityEngine;
using System;

namespace PP
{
    // What a layer's initializer sets on a node when it is (re)born; CreateInstance makes the initializer of its Type.
    [Serializable]
    public class NodeInitializerData
    {
        /// <summary>
        /// Each member maps to one initializer class in CreateInstance. A member added without its
        /// own case builds a UVInitializer.
        /// </summary>
        public enum EType
        {
            Color,
            Direction,
            Position,
            Rotation,
            Scale,
            UV
        }

        public enum EDirectionType
        {
            Cone,
            Arc,
            Planar,
            Sphere,
            Tangent
        }

        /// <summary>
        /// Type is read each time CreateInstance runs, so changing it changes only initializers
        /// created afterwards.
        /// </summary>
        public EType Type;
        public bool IsEnabled = true;

        //color
        public DColor StartColor = new DColor(Color.white, 1f);

        //direction and speed
        public EDirectionType DType = EDirectionType.Cone;
        public DFloat ConeAngle = new DFloat(30f, 1f, PPCurve.ELimitType.EN11);
        public DVector3 ConeDirection = new DVector3(Vector3.up, 1f);
        public DFloat ArcAngle = new DFloat(90f, 1f, PPCurve.ELimitType.EN11);
        public DVector3 ArcDir = new DVector3(Vector3.forward, 1f);
        public DVector3 PlanarDir = new DVector3(Vector3.up, 1f);
        public DVector3 TangentNormal = new DVector3(Vector3.up, 1f);
        public bool DirInheritRotation = true;
        public DFloat DirectionSpeed = new DFloat(1f, 1f, PPCurve.ELimitType.EN11);

        //rotation
        public DFloat Rotation = new DFloat(0f, 1f, PPCurve.ELimitType.EN11);

        //scale
        public DFloat ScaleX = new DFloat(1f, 1f, PPCurve.ELimitType.EN11);
        public DFloat ScaleY = new DFloat(1f, 1f, PPCurve.ELimitType.EN11);
        public bool ScaleUniformly = true;

        //uv
        public bool UVBuildFrames;
        public Vector2 UVStart = Vector2.zero;
        public Vector2 UVDimensions = Vector2.one;
        public int XTile = 1;
        public int YTile = 1;
        public DFloat UVFrame = new DFloat(0f, 1f, PPCurve.ELimitType.E01);

        public NodeInitializer CreateInstance()
        {
            switch (Type)
            {
                case EType.Color: return new ColorInitializer(this);
                case EType.Direction: return new DirectionInitializer(this);
                case EType.Position: return new PositionInitializer(this);
                case EType.Rotation: return new RotationInitializer(this);
                case EType.Scale: return new ScaleInitializer(this);
                // The default branch covers UV, and also any EType value cast from an int outside
                // the listed members.
                default: return new UVInitializer(this);
            }
        }
    }
}
