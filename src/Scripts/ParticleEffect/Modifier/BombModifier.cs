using UnityEngine;

namespace PP
{
    public class BombModifier : NodeModifier
    {
        public BombModifier(NodeModifierData data) : base(data)
        {
        }

        public override void OnRebirth(PPNode node)
        {
            node.BombMag = _data.BombMagnitude.GetValue(node.EmitterElapsedTime);
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            deltaTime = 0.01666f;					                        // force 60 FPS

            float magnitude = node.BombMag;	                                // get the magnitude
            Vector3 bomb_direction = node.Emitter.ClientRotAlways * _data.BombDir;	                // grab the direction
            Vector3 checkPos = node.CheckedPos;				                // grab the node to emitter relative location

            Vector3 delta = checkPos - node.ClientPos;        
            if(node.Layer.EmitterData.Shape == PPEmitterData.EEmitShape.SkinnedMeshRenderer)
            {
                delta.x = Random.Range(-1.0f, 1.0f);
                delta.y = Random.Range(-1.0f, 1.0f);
                delta.z = Random.Range(-1.0f, 1.0f); ;
            }
            if (delta.sqrMagnitude <= 0.0001f) return;
            
            float dist = delta.magnitude;			    // get the distance

            Vector3 newDirection = Vector3.zero;                            // setup a new vector
            float decay = _data.BombDecay;

            if (_data.BombDecayType == NodeModifierData.EBombDecayType.Constant || dist <= decay)
            {
                switch (_data.BombType)
                {
                    case NodeModifierData.EBombType.Spherical:		                    // spherical
                        newDirection = delta / dist;			                // calculate the vector from the emitter to the node
                        break;

                    case NodeModifierData.EBombType.Planar:						        // planar
                        // grab the dot product
                        dist = Vector3.Dot(bomb_direction, delta);

                        if (dist < 0)				                // behind the emitter
                        {
                            // calculate the distance from the node to the plane defined by bombDirection and the emitter
                            dist = -dist;
                            // set the direction
                            newDirection = -bomb_direction;
                        }
                        else
                        {
                            // set the direction
                            newDirection = bomb_direction;
                        }

                        break;
                    case NodeModifierData.EBombType.Cylindrical:				        // cylindrical

                        // grab the dot product
                        dist = Vector3.Dot(bomb_direction, delta);

                        // project node position onto line
                        newDirection = delta - (dist * bomb_direction);

                        dist = newDirection.magnitude;		            // grab the magnitude

                        if (dist != 0.0f)
                        {

                            newDirection = newDirection / dist;     // get the direction
                        }
                            break;
                    default:
                        Debug.LogError("wrong bomb type!");
                        break;
                }

                node.BombModifierTime += deltaTime;

                float decayFactor = 1f;
                if (_data.BombDecayType == NodeModifierData.EBombDecayType.Linear)
                {
                    decayFactor = (decay - dist) / decay;
                }
                else if (_data.BombDecayType == NodeModifierData.EBombDecayType.Exponential)
                {
                    decayFactor = Mathf.Exp(-dist / decay);
                }

                magnitude /= node.BombModifierTime * node.BombModifierTime;
                node.Velocity += decayFactor * magnitude * deltaTime * newDirection; // apply the magnitude
            }
        }
    }
}
