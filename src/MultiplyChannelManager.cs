/*
 * Builds and runs the multi-channel camera rig for a scene, kept as a single instance reachable
 * through instance. Callers first pass the JSON configuration to LoadJsonOptionFromJObject, which
 * sets displayMode and creates the MC_OptionReader. Init then reads the head height from
 * client.ini and, for each camera/screen pair, creates the cameras, their viewport rectangles and
 * the virtual screen objects, recording each camera with its eye and screen in a mapping list.
 * Every frame Update hands each mapping to MC_PMSetter.SetCameraMatrix, and the public properties
 * and methods adjust eye spacing, focal offset, curvature, head pose and eye order on the nodes
 * Init created.
 */
using System;
using UnityEngine;
using IniParser;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace MultiplyChannel
{
    /// <summary>
    /// 主游戏管理类。在主游戏中负责根节点的建立，调用方法确定左右屏幕位置。
    /// 通过别的部分留出的接口，接受更改玩家视点坐标和摄像机朝向。
    /// </summary>
    public class MultiplyChannelManager : MonoBehaviour
    {

        /*
         常变量，属性，类实例化，初始化，方法
        */
        public static float STEREO_EYES_DISTANCE_DEFAULT = 0.062f;
        /// <summary>
        /// Both defaults are applied through the stereoEyesDistance and stereoFocalLength setters
        /// at the end of Init. As public static fields they can be changed before Init runs.
        /// </summary>
        public static float STEREO_FOCAL_LENGTH_DEFAULT = 0.2f;

        private static MultiplyChannelManager s_instance = null;


        //左右眼虚拟位置对象和左右eyesObj的代理(如果不是立体显示模式，两个指向同一个物体，让全局输入方向对齐到左眼方向上)
        private GameObject[] m_eyeDelegates = new GameObject[2];


        //这里面管理的是左右摄像机机群，每个摄像机都渲染一块虚拟屏幕 for active stereo 
        [Obsolete("旧版本方法，即将被废弃")]
        List<GameObject> m_leftCamList = new List<GameObject>();
        [Obsolete("旧版本方法，即将被废弃")]
        List<GameObject> m_rightCamList = new List<GameObject>();
        [Obsolete("旧版本方法，即将被废弃")]
        List<MC_PMSetter> m_matrixSetter = new List<MC_PMSetter>();

        /// <summary>
        /// Holds one entry per camera Init created: one per pair in Normal mode and two per pair,
        /// left and right, in the stereo modes. Update and SwapEyes walk this list.
        /// </summary>
        List<ScreenCameraMappingInfo> m_screenCameraMappingList = new List<ScreenCameraMappingInfo>();

        private MC_OptionReader m_reader;
        private float m_stereoEyesDistance;
        private float m_stereoFocalLength;
        private float m_curvature;
        /// <summary>
        /// Toggled by SwapEyes; when true, left-eye cameras are driven from the right delegate and
        /// the other way round.
        /// </summary>
        private bool m_eyesReverse;
        private GameObject m_camerasObj;
        private GameObject m_leftEyesObj;
        private GameObject m_rightEyesObj;
        [Obsolete("旧版本方法，即将被废弃")]
        private GameObject m_screensObj;
        private GameObject m_leftCameras;
        private GameObject m_rightCameras;

        public static MultiplyChannelManager instance
        {
            get { return s_instance; }
        }

        public GameObject cameraPrefab;         //摄像机预制体，在Inspector面板设定

        public GameObject fusionSetterPrefab;   //融合设置预制体，在Inspector面板设定

        public GameObject canvas;               //UICanvas，主游戏的主画面，一般挂载在头部。在场景Hierarchy列表中已有，拖动指定

        public MCE_DisplayMode displayMode;

        public FusionSetter fusionSetter;       //FusionSetter预制体，用来对屏幕融合区进行渐变处理

        public GameObject headObj;              //头部节点，眼睛代理挂在其下

        /// <summary>
        /// True for both ActiveStereo and PassiveStereo.
        /// </summary>
        public bool isStereoMode        //是否为立体显示，属性
        {
            get { return displayMode != MCE_DisplayMode.Normal; }
        }

        public float stereoEyesDistance //双眼距离，属性
        {
            get { return m_stereoEyesDistance; }
            // In the stereo modes the two delegates are placed symmetrically under headObj: the
            // default 0.062 puts them at x = -0.031 and +0.031. In Normal mode only the value is
            // stored. The setter needs the m_eyeDelegates that Init creates.
            set
            {
                m_stereoEyesDistance = value;
                if (isStereoMode)
                {
                    float v = m_stereoEyesDistance * 0.5f;
                    m_eyeDelegates[0].transform.localPosition = new Vector3(-v, 0, 0);
                    m_eyeDelegates[1].transform.localPosition = new Vector3(v, 0, 0);
                }
            }
        }

        public float stereoFocalLength  //焦距，属性
        {
            get { return m_stereoFocalLength; }
            set
            {
                m_stereoFocalLength = value;
                if (isStereoMode)
                {
                    // v is half the focal length, 0.1 for the default. The left camera group moves
                    // to +v on x, which the [Cameras] axis note calls the left side, and the right
                    // group moves to -v.
                    float v = m_stereoFocalLength * 0.5f;

                    foreach (GameObject l in m_leftCamList)
                    {
                        l.transform.localPosition = new Vector3(v, 0, 0);
                    }

                    foreach (GameObject r in m_rightCamList)
                    {
                        r.transform.localPosition = new Vector3(-v, 0, 0);
                    }
                    float h = headObj.transform.localPosition.y;
                    // Both groups take the head node's local height. They are written inside the
                    // loop over mappings, so they move only when that list is non-empty, and each
                    // pass writes the same values.
                    foreach(ScreenCameraMappingInfo info in m_screenCameraMappingList)
                    {
                        m_leftCameras.transform.localPosition = new Vector3(v, h, 0);
                        m_rightCameras.transform.localPosition = new Vector3(-v, h, 0);
                    }
                }
            }
        }

        public float curvature          //曲率，属性
        {
            get { return m_curvature; }
            set
            {
                m_curvature = value;

                // Reaches every SurfaceCorrection on this object and its children. A curvature of
                // 0 disables them, and any other value enables them with that curvature.
                SurfaceCorrection[] scArr = GetComponentsInChildren<SurfaceCorrection>();
                foreach (SurfaceCorrection sc in scArr)
                {
                    sc.curvature = m_curvature;
                    sc.enabled = (m_curvature != 0);
                }
            }
        }

        /// <summary>
        /// 初始化方法，根据显示模式在游戏对象列表中添加相应节点，创建摄像机，虚拟屏幕，添加融合和其他功能，并为摄像机镜头赋予裁切矩阵
        /// </summary>
        public void Init()
        {
            // Requires LoadJsonOptionFromJObject to have run first, because m_reader and
            // displayMode are read here. client.ini is read from StreamingAssets, and its
            // [MC_Core] default_head_height sets the height of the camera root.
            var iniParser = new FileIniDataParser();
            var iniData = iniParser.ReadFile(Application.streamingAssetsPath + "/client.ini");
            // Read with the invariant culture, so "1.6" means the same on every machine. It throws
            // if the key is missing or malformed.
            float headHeight = float.Parse(iniData["MC_Core"]["default_head_height"], CultureInfo.InvariantCulture);

            //Cameras组是摄像机上级，[Cameras]的z坐标轴指向屏幕,y坐标轴指向上方,x左正右负
            m_camerasObj = CreateGameObject("[Cameras]", gameObject);
            m_camerasObj.transform.localPosition = new Vector3(0, headHeight, 0);

            // cw is each channel's viewport width: with three pairs, each camera covers a third of
            // the output.
            float cw = (1f / m_reader.cameraScreenPairs.Length);

            switch (displayMode)
            {
                case MCE_DisplayMode.Normal:
                    {
                        m_leftEyesObj = CreateGameObject("[Left_Eye]", gameObject);

                        //左右都指向同一个物体，让输入的方向都指向左眼方向
                        m_eyeDelegates[0] = m_eyeDelegates[1] = CreateGameObject("Camera_Delegate", headObj);

                        int i = 0;
                        foreach (CameraScreenPair csp in m_reader.cameraScreenPairs)
                        {
                            //1.创建摄像机 2.添加相机组件 3.创建虚拟屏幕 4.赋予虚拟屏幕信息
                            var cam = CreateCameraPrefab();
                            cam.name = string.Format("Camera_{0}", i);
                            cam.transform.SetParent(m_camerasObj.transform, false);

                            var scr = CreateGameObject(string.Format("Screen_{0}", i), m_leftEyesObj);
                            scr.transform.localPosition = csp.screen_pos;
                            scr.transform.localRotation = csp.screen_rot;
                            scr.transform.localScale = csp.screen_scale;

                            var camComponent = cam.GetComponent<Camera>();
                            // Camera i takes the i-th vertical strip: with three pairs, camera 1
                            // gets x = 0.333 and width 0.333.
                            camComponent.rect = new Rect((i * 1.0f) / m_reader.cameraScreenPairs.Length, 0, cw, 1);

                            m_screenCameraMappingList.Add(new ScreenCameraMappingInfo
                            {
                                eyeType = EyeType.LeftEye,
                                camera = camComponent,
                                eye = m_eyeDelegates[0].transform,
                                screen = scr.transform
                            });
                            ++i;
                        }

                        break;
                    }
                case MCE_DisplayMode.ActiveStereo:
                    {
                        // Each pair gets two cameras, one per eye, and each sees its own copy of
                        // the screen under [Left_Eye] or [Right_Eye]. Both cameras use the same
                        // strip, and stereoTargetEye routes each to one eye's image. These camera
                        // groups sit directly under this object rather than under [Cameras].
                        var camsLeft = CreateGameObject("[Left_Camera]", gameObject);
                        var camsRight = CreateGameObject("[Right_Camera]", gameObject);

                        m_leftEyesObj = CreateGameObject("[Left_Eye]", gameObject);
                        m_rightEyesObj = CreateGameObject("[Right_Eye]", gameObject);
                        m_eyeDelegates[0] = CreateGameObject("Camera_Delegate_L", headObj);
                        m_eyeDelegates[1] = CreateGameObject("Camera_Delegate_R", headObj);

                        int i = 0;
                        foreach (CameraScreenPair csp in m_reader.cameraScreenPairs)
                        {
                            //1.创建摄像机 2.添加相机组件 3.创建虚拟屏幕 4.赋予虚拟屏幕信息
                            var cam = CreateCameraPrefab();
                            cam.name = string.Format("Camera_{0}", i);
                            cam.transform.SetParent(camsLeft.transform, false);

                            var scr = CreateGameObject(string.Format("Screen_{0}", i), m_leftEyesObj);
                            scr.transform.localPosition = csp.screen_pos;
                            scr.transform.localRotation = csp.screen_rot;
                            scr.transform.localScale = csp.screen_scale;

                            var camComponent = cam.GetComponent<Camera>();
                            camComponent.stereoTargetEye = StereoTargetEyeMask.Left;
                            camComponent.rect = new Rect((i * 1.0f) / m_reader.cameraScreenPairs.Length, 0, cw, 1);

                            m_screenCameraMappingList.Add(new ScreenCameraMappingInfo
                            {
                                eyeType = EyeType.LeftEye,
                                camera = camComponent,
                                eye = m_eyeDelegates[0].transform,
                                screen = scr.transform
                            });

                            cam = CreateCameraPrefab();
                            cam.name = string.Format("Camera_{0}", i);
                            cam.transform.SetParent(camsRight.transform, false);

                            scr = CreateGameObject(string.Format("Screen_{0}", i), m_rightEyesObj);
                            scr.transform.localPosition = csp.screen_pos;
                            scr.transform.localRotation = csp.screen_rot;
                            scr.transform.localScale = csp.screen_scale;

                            camComponent = cam.GetComponent<Camera>();
                            camComponent.stereoTargetEye = StereoTargetEyeMask.Right;
                            camComponent.rect = new Rect((i * 1.0f) / m_reader.cameraScreenPairs.Length, 0, cw, 1);

                            m_screenCameraMappingList.Add(new ScreenCameraMappingInfo
                            {
                                eyeType = EyeType.RightEye,
                                camera = camComponent,
                                eye = m_eyeDelegates[1].transform,
                                screen = scr.transform
                            });
                            ++i;
                        }
                        m_leftCameras = camsLeft;
                        m_rightCameras = camsRight;

                        break;
                    }
                case MCE_DisplayMode.PassiveStereo:
                    {
                        var camsLeft = CreateGameObject("[Left_Camera]", gameObject);
                        var camsRight = CreateGameObject("[Right_Camera]", gameObject);

                        m_leftEyesObj = CreateGameObject("[Left_Eye]", gameObject);
                        m_rightEyesObj = CreateGameObject("[Right_Eye]", gameObject);
                        m_eyeDelegates[0] = CreateGameObject("Camera_Delegate_L", headObj);
                        m_eyeDelegates[1] = CreateGameObject("Camera_Delegate_R", headObj);

                        int i = 0;

                        // Passive stereo halves every strip and interleaves the eyes: with two
                        // pairs, the left cameras start at x = 0 and 0.5 and the right ones at
                        // 0.25 and 0.75, each 0.25 wide.
                        float cw_p = cw * 0.5f;
                        foreach (CameraScreenPair csp in m_reader.cameraScreenPairs)
                        {
                            //1.创建摄像机 2.添加相机组件 3.创建虚拟屏幕 4.赋予虚拟屏幕信息
                            var cam = CreateCameraPrefab();
                            cam.name = string.Format("Camera_{0}", i);
                            cam.transform.SetParent(camsLeft.transform, false);

                            var scr = CreateGameObject(string.Format("Screen_{0}", i), m_leftEyesObj);
                            scr.transform.localPosition = csp.screen_pos;
                            scr.transform.localRotation = csp.screen_rot;
                            scr.transform.localScale = csp.screen_scale;

                            var camComponent = cam.GetComponent<Camera>();
                            camComponent.rect = new Rect((i * 2.0f) / (m_reader.cameraScreenPairs.Length * 2), 0, cw_p, 1);

                            m_screenCameraMappingList.Add(new ScreenCameraMappingInfo
                            {
                                eyeType = EyeType.LeftEye,
                                camera = camComponent,
                                eye = m_eyeDelegates[0].transform,
                                screen = scr.transform
                            });

                            cam = CreateCameraPrefab();
                            cam.name = string.Format("Camera_{0}", i);
                            cam.transform.SetParent(camsRight.transform, false);

                            scr = CreateGameObject(string.Format("Screen_{0}", i), m_rightEyesObj);
                            scr.transform.localPosition = csp.screen_pos;
                            scr.transform.localRotation = csp.screen_rot;
                            scr.transform.localScale = csp.screen_scale;

                            camComponent = cam.GetComponent<Camera>();
                            camComponent.rect = new Rect((i * 2.0f + 1.0f) / (m_reader.cameraScreenPairs.Length * 2), 0, cw_p, 1);
                            m_screenCameraMappingList.Add(new ScreenCameraMappingInfo
                            {
                                eyeType = EyeType.RightEye,
                                camera = camComponent,
                                eye = m_eyeDelegates[1].transform,
                                screen = scr.transform
                            });
                            ++i;
                        }
                        m_leftCameras = camsLeft;
                        m_rightCameras = camsRight;

                        // When at least one mapping exists, these head-height positions are
                        // replaced by the stereoFocalLength setter at the end of Init.
                        if (m_leftCameras != null)
                        {
                            m_leftCameras.transform.localPosition = new Vector3(0, headHeight, 0);
                        }

                        if (m_rightCameras != null)
                        {
                            m_rightCameras.transform.localPosition = new Vector3(0, headHeight, 0);
                        }

                        break;
                    }
            }
            // These two lines must stay after the switch, because the setters position the eye
            // delegates and camera groups that it creates.
            stereoEyesDistance = STEREO_EYES_DISTANCE_DEFAULT;
            stereoFocalLength = STEREO_FOCAL_LENGTH_DEFAULT;
        }

        public void SetObservationPoint(Vector3 pos)
        {
            // Sets the head node's world position, and the eye delegates under headObj follow it.
            headObj.transform.position = pos;
        }
        public void SetObservationRotation(Vector3 euler)
        {
            // The camera groups rotate: [Cameras], and in stereo [Left_Camera] and [Right_Camera].
            // The eye and screen groups stay fixed.
            m_camerasObj.transform.localRotation = Quaternion.Euler(euler);
            // The stereo camera groups exist only after Init has run in a stereo mode, and this
            // branch dereferences them.
            if (isStereoMode)
            {
                m_leftCameras.transform.localRotation = m_camerasObj.transform.localRotation;
                m_rightCameras.transform.localRotation = m_camerasObj.transform.localRotation;
            }
        }
        /// <summary>
        /// project.stereo is cast directly to MCE_DisplayMode. The return value is true whenever
        /// the method returns, since new never yields null; malformed JSON surfaces as an exception
        /// from the reader instead.
        /// </summary>
        public bool LoadJsonOptionFromJObject(JObject root)
        {
            displayMode = (MCE_DisplayMode)root["project"]["stereo"].Value<int>();
            m_reader = new MC_OptionReader(root);
            return m_reader != null;
        }

        [ContextMenu("切换左右眼")]
        public void SwapEyes()
        {
            // The flag flips on every call, in any mode. In Normal mode both delegates are one
            // object, so there is nothing to rewire.
            m_eyesReverse = !m_eyesReverse;

            // The MC_PMSetter components under all camera groups are rewired, and so is the eye
            // of each camera that Update sets.
            if (displayMode != MCE_DisplayMode.Normal)
            {
                MC_PMSetter[] arr = GetComponentsInChildren<MC_PMSetter>();
                foreach (MC_PMSetter setter in arr)
                {
                    setter.leftCameraObj = m_eyeDelegates[m_eyesReverse ? 1 : 0];
                    setter.rightCameraObj = m_eyeDelegates[m_eyesReverse ? 0 : 1];
                }
                foreach (ScreenCameraMappingInfo info in m_screenCameraMappingList)
                {
                    // The index is 0 when the entry's eye type and the reversal flag disagree. A
                    // LeftEye entry gets delegate 0 normally and delegate 1 once reversed, and a
                    // RightEye entry gets the opposite.
                    info.eye = m_eyeDelegates[(info.eyeType == EyeType.LeftEye) != m_eyesReverse ? 0 : 1].transform;
                }
            }
        }

        /// <summary>
        /// 若果设定了摄像机Prefab，使用Prefab。否则创建一个空对象，挂上Camera组件
        /// </summary>
        /// <returns>由Prefab或者自动创建得到的Camera物体的GameObject</returns>
        GameObject CreateCameraPrefab()
        {
            GameObject ret = null;
            // Without a prefab, the bare camera object is flagged DontSave so it is not saved with
            // the scene; Init then names and parents it.
            if (null == cameraPrefab)
            {
                ret = new GameObject();
                ret.hideFlags = HideFlags.DontSave;
                ret.AddComponent<Camera>();
            }
            else
            {
                ret = Instantiate(cameraPrefab);
            }
            return ret;
        }
        /// <summary>
        /// 创建一个游戏对象，将父节点的Transform对齐为新创建的Transform的父节点
        /// </summary>
        /// <param name="name">新游戏对象的名字</param>
        /// <param name="parent">需要指定的父节点</param>
        static GameObject CreateGameObject(string name, GameObject parent)
        {
            var ret = new GameObject(name);
            // worldPositionStays is false, so the new object keeps an identity local transform and
            // sits at its parent's origin.
            ret.transform.SetParent(parent.transform, false);
            return ret;
        }

        void Awake()
        {
            // The first instance to wake becomes the singleton, and a second one throws, so the
            // scene must hold exactly one.
            if (s_instance == null)
            {
                s_instance = this;
            }
            else
            {
                throw new Exception("MultiplyChannelManager::Awake: "
                                    + "Can only have one instance in the scence.");
            }
        }

        void Update()
        {

            // Recomputes every camera's projection each frame from the current eye and screen
            // transforms. Before Init the list is empty and nothing happens.
            foreach (ScreenCameraMappingInfo info in m_screenCameraMappingList)
            {
                MC_PMSetter.SetCameraMatrix(info.eyeType, info.camera, info.screen, info.eye);
            }


        }
    }
}
