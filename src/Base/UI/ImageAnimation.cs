/*
 * Shows Frames on Image one after another. Update moves a timer forward only after Play and turns
 * it into a frame index at FrameRate frames per second. Past the last frame it wraps when Loop is
 * set, or stops on the last frame otherwise. ResetToBeginning stops playback and shows frame 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// plays Frames on Image, FrameRate a second, over and over when Loop.
    /// </summary>
    public class ImageAnimation : MonoBehaviour
    {
        public Image Image;
        public Sprite[] Frames;
        public float FrameRate = 12f;
        public bool Loop = true;

        protected float _elapsedTime;
        protected bool _playing;

        public void ResetToBeginning()
        {
            _playing = false;
            _elapsedTime = 0f;
            SetFrame(0);
        }

        public void Play()
        {
            _playing = true;
        }

        void Update()
        {
            if (!_playing || Frames.Length == 0)
            {
                return;
            }

            _elapsedTime += Time.deltaTime;
            // For example, FrameRate 12 and 0.5 s elapsed give frame 6. With 4 frames and Loop,
            // that wraps to 6 % 4 = 2.
            int frame = (int)(_elapsedTime * FrameRate);
            if (frame >= Frames.Length)
            {
                if (!Loop)
                {
                    _playing = false;
                    SetFrame(Frames.Length - 1);
                    return;
                }
                frame %= Frames.Length;
            }
            SetFrame(frame);
        }

        void SetFrame(int frame)
        {
            // This guards ResetToBeginning, which calls it with 0 even when Frames is empty.
            if (frame < Frames.Length)
            {
                Image.sprite = Frames[frame];
            }
        }
    }
}
