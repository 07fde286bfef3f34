using UnityEngine;

namespace MultiplyChannel
{
    /// <summary>
    /// 非对称投影视锥体矩阵的计算
    /// </summary>
    public static class MatrixHelper
    {
        /// <summary>
        /// Returns the off-axis perspective projection of the eye looking through a width x height
        /// screen centred on the screen's world position and facing along its world rotation. The
        /// near plane lies on the screen, at the eye's distance from it, in Unity's projection
        /// convention.
        /// </summary>
        /// <param name="eye"> 眼睛位置的Transform </param>
        /// <param name="screen"> 虚拟屏幕的Transform </param>
        /// <param name="width"> 屏幕宽度 </param>
        /// <param name="height"> 屏幕高度 </param>
        /// <param name="far"> 远裁切面距离 </param>
        public static Matrix4x4 CalMatrix(Transform eye, Transform screen, float width, float height, float far)
        {
            // The eye in the screen's frame; it sits at negative z, in front of the screen.
            Vector3 p = Quaternion.Inverse(screen.rotation) * (eye.position - screen.position);
            float near = -p.z;
            float left = -width / 2 - p.x;
            float right = width / 2 - p.x;
            float bottom = -height / 2 - p.y;
            float top = height / 2 - p.y;

            Matrix4x4 m = new Matrix4x4();
            m.m00 = 2 * near / (right - left);
            m.m02 = (right + left) / (right - left);
            m.m11 = 2 * near / (top - bottom);
            m.m12 = (top + bottom) / (top - bottom);
            m.m22 = -(far + near) / (far - near);
            m.m23 = -2 * far * near / (far - near);
            m.m32 = -1;
            return m;
        }
    }
}
