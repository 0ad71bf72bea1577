// Stand-in for the Moments GIF recorder (Moments.Recorder): while recording it holds the last frames the camera hands
// it (OnRenderImage), up to its buffer; there is no GIF encoder here, so Save stops the recording, keeps the frames and
// writes no file.
using System.Collections.Generic;
using UnityEngine;

namespace Moments
{
    public sealed class Recorder : MonoBehaviour
    {
        public int m_FramePerSecond = 15;
        public float m_BufferSize = 3f;

        readonly Queue<RenderTexture> frames = new Queue<RenderTexture>();

        bool recording;

        public void Record() { recording = true; }

        public void Save()
        {
            if (frames.Count == 0)
            {
                Debug.LogWarning("Nothing to save. Maybe you forgot to start the recorder?");
                return;
            }
            recording = false;
            Debug.LogWarning("No GIF encoder here: " + frames.Count + " frames kept, no file written.");
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (recording)
            {
                frames.Enqueue(source);
                while (frames.Count > Mathf.RoundToInt(m_BufferSize * m_FramePerSecond)) frames.Dequeue();
            }
            Graphics.Blit(source, destination);
        }
    }
}
