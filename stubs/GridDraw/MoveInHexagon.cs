// Stand-in for GridDraw.MoveInHexagon (asset-store hex-grid line effect): while active, its object walks the edges of a
// hexagonal grid from where it was activated, turning 60 degrees left or right at each corner, at `speed` units/second.
using UnityEngine;

namespace GridDraw
{
    public class MoveInHexagon : MonoBehaviour
    {
        public float speed = 10f;
        public float edgeLength = 2f;

        bool moving;
        Vector3 origin;
        Vector3 direction;
        float edgeLeft;

        public void Activate()
        {
            if (!moving)
            {
                origin = transform.localPosition;
            }
            transform.localPosition = origin;
            direction = Quaternion.Euler(0f, 60f * UnityEngine.Random.Range(0, 6), 0f) * Vector3.forward;
            edgeLeft = edgeLength;
            moving = true;
        }

        public void Deactivate()
        {
            if (moving)
            {
                transform.localPosition = origin;
            }
            moving = false;
        }

        void Update()
        {
            if (!moving)
            {
                return;
            }
            float step = speed * Time.deltaTime;
            while (step > 0f && edgeLength > 0f)
            {
                float d = Mathf.Min(step, edgeLeft);
                transform.localPosition += direction * d;
                step -= d;
                edgeLeft -= d;
                if (edgeLeft <= 0f)
                {
                    direction = Quaternion.Euler(0f, UnityEngine.Random.value < 0.5f ? 60f : -60f, 0f) * direction;
                    edgeLeft = edgeLength;
                }
            }
        }
    }
}
