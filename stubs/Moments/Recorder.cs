// Stand-in for the Moments GIF recorder (Moments.Recorder): while recording it takes a frame of the screen at its frame
// rate and keeps the last ones, up to its buffer (nothing is rendered here, so each frame is blank). Save hands the frames
// to a served GIF encoder (Sdcb.SimdCodecs.Gif) on a worker thread, writes the file into SaveFolder and calls back as the
// recorder does: OnPreProcessingDone when the frames are taken, OnFileSaveProgress and OnFileSaved from the worker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sdcb.SimdCodecs.Gif;
using UnityEngine;

namespace Moments
{
    public sealed class Recorder : MonoBehaviour
    {
        const int Width = 320, Height = 200;

        public int m_FramePerSecond = 15;
        public float m_BufferSize = 3f;

        public string SaveFolder { get; set; } = Application.persistentDataPath;

        public Action OnPreProcessingDone;
        public Action<int, float> OnFileSaveProgress;
        public Action<int, string> OnFileSaved;

        readonly Queue<byte[]> frames = new Queue<byte[]>();

        bool recording;
        float nextFrameTime;
        int lastWorkerId;

        public void Record()
        {
            recording = true;
            nextFrameTime = Time.unscaledTime;
        }

        public void Save()
        {
            if (frames.Count == 0)
            {
                Debug.LogWarning("Nothing to save. Maybe you forgot to start the recorder?");
                return;
            }
            recording = false;
            var gifFrames = frames.Select(f => new GifAnimationFrame(f, TimeSpan.FromSeconds(1.0 / m_FramePerSecond))).ToArray();
            frames.Clear();
            OnPreProcessingDone?.Invoke();
            int id = ++lastWorkerId;
            string path = Path.Combine(SaveFolder, DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".gif");
            Task.Run(() =>
            {
                byte[] gif = GifEncoder.EncodeAnimation(gifFrames, Width, Height, 3, new GifEncodeOptions { LoopCount = 0 });
                OnFileSaveProgress?.Invoke(id, 1f);
                Directory.CreateDirectory(SaveFolder);
                File.WriteAllBytes(path, gif);
                OnFileSaved?.Invoke(id, path);
            });
        }

        void Update()
        {
            if (!recording || Time.unscaledTime < nextFrameTime) return;
            nextFrameTime += 1f / m_FramePerSecond;
            frames.Enqueue(new byte[Width * Height * 3]);
            while (frames.Count > Mathf.RoundToInt(m_BufferSize * m_FramePerSecond)) frames.Dequeue();
        }
    }
}
