/*
 * Fits a Unity camera's projection to a virtual screen rectangle seen from an eye position. Both
 * paths call MatrixHelper.CalMatrix with the eye transform, the screen transform, the screen's x
 * and y scale as its size, and the camera's far clip plane. MultiplyChannelManager.Update calls
 * the static SetCameraMatrix once per mapping, while this component's own Update drives one camera
 * from its inspector fields. In both, MultiplyChannelManager.instance.displayMode chooses between
 * per-eye stereo matrices and the single projectionMatrix.
 */
using UnityEngine;

namespace MultiplyChannel
{
    /// <summary>
    /// 此脚本挂在摄像机上。得到在世界空间中的虚拟屏幕位置（Unity GameObject）和双眼位置（Unity GameObject），为摄像机（Unity camera）设定一个非对称投影视锥体矩阵
    /// </summary>
    public class MC_PMSetter : MonoBehaviour
    {
        public GameObject leftCameraObj;            //左眼位置的Unity GameObject
        public GameObject rightCameraObj;           //右眼位置的Unity GameObject
        public GameObject screenObj;                //虚拟屏幕的Unity GameObject
        public Camera targetCamera;                 //需要设置投影视锥体矩阵的摄像机的Unity camera组件

        /// <summary>
        ///  此方法用于为眼部摄像机进行矩阵调制
        /// </summary>
        /// <param name="et"> 眼睛类型 </param>
        /// <param name="cmr"> 需要设置投影矩阵的摄像机 </param>
        /// <param name="scr"> 虚拟屏幕的Transform </param>
        /// <param name="eye"> 眼睛位置的Transform </param>
        public static void SetCameraMatrix(EyeType et, Camera cmr, Transform scr, Transform eye)
        {
            Matrix4x4 classical_perspective_matrix = 
                MatrixHelper.CalMatrix(eye, scr, scr.localScale.x, scr.localScale.y, cmr.farClipPlane);
            if(MultiplyChannelManager.instance.displayMode == MCE_DisplayMode.ActiveStereo)
            {
                // The cast to Camera.StereoscopicEye goes by underlying value, so EyeType's left
                // and right members must share the numeric values of StereoscopicEye.Left and
                // Right.
                cmr.SetStereoProjectionMatrix((Camera.StereoscopicEye)et, classical_perspective_matrix);
            }
            else
            {
                cmr.projectionMatrix = classical_perspective_matrix;
            }
            // Copies the screen's local rotation onto the camera on every call, so the camera's
            // orientation follows its screen, and a rotation set on this camera elsewhere is
            // overwritten next frame.
            cmr.transform.localRotation = scr.localRotation;
        }

        void Update()
        {
            // All four references are required. While any one is missing, the warning is logged on
            // every frame and nothing is changed.
            if(leftCameraObj == null || rightCameraObj == null || screenObj == null || targetCamera == null)
            {
                Debug.LogWarning("MC_PMSetter: some parameter is null, this script will not doing anything!");
                return;
            }

            Matrix4x4 left_PM, right_PM;

            //通过MultiplyChannelManager，判断是否为活动立体显示模式
            if(MultiplyChannelManager.instance.displayMode == MCE_DisplayMode.ActiveStereo)
            {
                left_PM = MatrixHelper.CalMatrix(leftCameraObj.transform, screenObj.transform, screenObj.transform.localScale.x, screenObj.transform.localScale.y, targetCamera.farClipPlane);
                right_PM = MatrixHelper.CalMatrix(rightCameraObj.transform, screenObj.transform, screenObj.transform.localScale.x, screenObj.transform.localScale.y, targetCamera.farClipPlane);
                // Half the focal length is applied in opposite directions: with the default 0.2,
                // each matrix gets a 0.1 shift. Post-multiplying by the translation moves
                // view-space points before projection, by -0.1 on x for the left eye and +0.1 for
                // the right.
                float focal = MultiplyChannelManager.instance.stereoFocalLength / 2;
                left_PM *= Matrix4x4.Translate(new Vector3(-focal, 0, 0));          //调整各自的PM，让眼睛平行于屏幕
                right_PM *= Matrix4x4.Translate(new Vector3(focal, 0, 0));
                
                targetCamera.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, left_PM);
                targetCamera.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, right_PM);
                // Only the left eye object's rotation is used, and it applies to both eyes of this
                // camera.
                targetCamera.transform.localRotation = leftCameraObj.transform.localRotation;
            }
            else
            {
                // Outside active stereo only the left eye object is used; rightCameraObj is still
                // required by the check above.
                left_PM = MatrixHelper.CalMatrix(leftCameraObj.transform, screenObj.transform, screenObj.transform.localScale.x, screenObj.transform.localScale.y, targetCamera.farClipPlane);
                targetCamera.projectionMatrix = left_PM;
                targetCamera.transform.localRotation = leftCameraObj.transform.localRotation;
            }
        }

    }
}
