using UnityEngine;

namespace MultiplyChannel
{
    /// <summary>
    /// 曲面校正组件，挂在摄像机上，曲率由 MultiplyChannelManager.curvature 设定
    /// </summary>
    public class SurfaceCorrection : MonoBehaviour
    {
        public float curvature;
    }
}
