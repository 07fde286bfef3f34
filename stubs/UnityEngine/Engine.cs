// Stand-in for the Unity engine (not Unity itself): the camera, log, paths and attribute that
// MultiplyChannel calls, written for this project. Nothing is rendered.
using System;
using System.IO;

namespace UnityEngine
{
    [Flags]
    public enum StereoTargetEyeMask
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3
    }

    public class Camera : Behaviour
    {
        public enum StereoscopicEye
        {
            Left,
            Right
        }

        private Matrix4x4 m_leftMatrix = Matrix4x4.identity;
        private Matrix4x4 m_rightMatrix = Matrix4x4.identity;

        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public float farClipPlane { get; set; } = 1000;

        /// <summary>
        /// Starts as the identity matrix in this stub. Unity's getter instead gives the perspective
        /// matrix built from the camera's field of view and clip planes until one is assigned.
        /// </summary>
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;

        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;

        public void SetStereoProjectionMatrix(StereoscopicEye eye, Matrix4x4 matrix)
        {
            if (eye == StereoscopicEye.Left)
            {
                m_leftMatrix = matrix;
            }
            else
            {
                m_rightMatrix = matrix;
            }
        }

        public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye)
        {
            return eye == StereoscopicEye.Left ? m_leftMatrix : m_rightMatrix;
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }
    }

    public static class Application
    {
        /// <summary>
        /// The StreamingAssets folder beside the running program.
        /// </summary>
        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenuAttribute : Attribute
    {
        public ContextMenuAttribute(string itemName)
        {
        }
    }
}
