using UnityEngine;

namespace MultiplyChannel
{
    /// <summary>
    /// 显示模式，与配置中 project/stereo 的整数 0, 1, 2 一一对应
    /// </summary>
    public enum MCE_DisplayMode
    {
        Normal,
        ActiveStereo,
        PassiveStereo
    }

    /// <summary>
    /// 眼睛类型，顺序与 Camera.StereoscopicEye 相同
    /// </summary>
    public enum EyeType
    {
        LeftEye,
        RightEye
    }

    /// <summary>
    /// 一块屏幕及其摄像机在配置中的信息
    /// </summary>
    public struct CameraScreenPair
    {
        public Vector3 camera_pos;
        public Vector3 screen_pos;
        public Quaternion screen_rot;
        public Vector3 screen_scale;
        public Vector4 fusion_para;
    }

    /// <summary>
    /// 每帧为摄像机设置投影矩阵时所需的眼睛、摄像机和虚拟屏幕
    /// </summary>
    public class ScreenCameraMappingInfo
    {
        public EyeType eyeType;
        public Camera camera;
        public Transform eye;
        public Transform screen;
    }
}
