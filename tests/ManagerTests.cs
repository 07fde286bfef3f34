/*
 * Tests MultiplyChannelManager on configurations built in code. They cover camera trees and
 * viewport rects per display mode, the off-axis matrices set on Update, eye and camera-group
 * offsets, curvature, observation point and rotation, eye swapping, the single-instance rule and
 * the choice of screens by cluster entry. Scene makes the root, Head and manager, and Rig also
 * loads a configuration and calls Init, the order the start script uses. Parallel runs are off for
 * the whole assembly, since the manager instance and StatusStorage are static and one test swaps
 * the process-wide culture and error writer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MultiplyChannel;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiplyChannel.Tests
{
    /// <summary>
    /// Each test builds the scene as the start script's scene would, and destroys it afterwards so
    /// that the next manager can become the instance.
    /// </summary>
    public class ManagerTests : IDisposable
    {
        /// <summary>
        /// The loopback address is one of this machine's own, so a cluster entry carrying it
        /// selects this machine's screens.
        /// </summary>
        const string Local = "127.0.0.1";

        public void Dispose()
        {
            DestroyScene();
        }

        [Fact]
        public void StartMakesTheShippedConfigurationsCamera()
        {
            // Reads config.json from the StreamingAssets folder beside the test binaries, so it
            // passes only when that file gives this machine exactly one camera.
            MultiplyChannelManager manager = Scene();
            manager.gameObject.AddComponent<MC_Starter>();
            manager.gameObject.SendMessage("Start");

            Camera camera = Assert.Single(manager.GetComponentsInChildren<Camera>());
            Assert.Equal("[Cameras]", camera.transform.parent.gameObject.name);
        }

        [Fact]
        public void ReadsTheModeAndOnlyThisMachinesScreensWhateverTheCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, so this shows that numbers such as -4.5
            // in the comma-separated strings are parsed independently of culture. The finally
            // block puts the culture back even if Rig throws.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            MultiplyChannelManager manager;
            try
            {
                // cam "1, x ,3" selects the first and third of the three screens, since ids count
                // from 1. The spaces are allowed, and the x adds no screen.
                manager = Rig(Config(2, Local, "1, x ,3", Screen("-4.5,0,2"), Screen("0,0,2"),
                                     Screen("4,0,1", "0,0.7071068,0,0.7071068", "3,1.5")));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(MCE_DisplayMode.PassiveStereo, manager.displayMode);
            // The [Cameras] group is raised to a height of 1.6 here, as in normal mode.
            Assert.Equal(1.6f, Find("[Cameras]").localPosition.y, 5);
            // Passive stereo keeps one virtual screen per selected camera under [Left_Eye].
            Transform[] screens = Children("[Left_Eye]");
            Assert.Equal(2, screens.Length);
            Assert.Equal(new Vector3(-4.5f, 0, 2), screens[0].localPosition);
            Assert.Equal(new Vector3(4, 0, 1), screens[1].localPosition);
            Assert.Equal(new Quaternion(0, 0.7071068f, 0, 0.7071068f), screens[1].localRotation);
            // size "3,1.5" becomes the x and y scale, with z left at 1.
            Assert.Equal(new Vector3(3, 1.5f, 1), screens[1].localScale);
        }

        [Fact]
        public void NormalModeMakesOneCameraPerScreenSideBySide()
        {
            // Three screens give three cameras, each a third of the width, at rect x 0, 1/3 and
            // 2/3.
            MultiplyChannelManager manager = Rig(Config(0, Local, "1,2,3", Screen("0,0,2"), Screen("0,0,2"), Screen("0,0,2")));

            Assert.Equal(1.6f, Find("[Cameras]").localPosition.y, 5);
            Camera[] cameras = manager.GetComponentsInChildren<Camera>();
            Assert.Equal(3, cameras.Length);
            for (int i = 0; i < 3; ++i)
            {
                Assert.Equal("[Cameras]", cameras[i].transform.parent.gameObject.name);
                Assert.Equal(i / 3f, cameras[i].rect.x, 5);
                Assert.Equal(1 / 3f, cameras[i].rect.width, 5);
            }
        }

        [Fact]
        public void ActiveStereoMakesALeftAndARightCameraOnEachScreensRect()
        {
            // Two screens give four cameras, all the left ones first. So cameras[i] and cameras[i
            // + 2] belong to screen i and share its rect at x i/2.
            MultiplyChannelManager manager = Rig(Config(1, Local, "1,2", Screen("0,0,2"), Screen("0,0,2")));

            Camera[] cameras = manager.GetComponentsInChildren<Camera>();
            Assert.Equal(4, cameras.Length);
            for (int i = 0; i < 2; ++i)
            {
                Camera left = cameras[i], right = cameras[i + 2];
                Assert.Equal("[Left_Camera]", left.transform.parent.gameObject.name);
                Assert.Equal("[Right_Camera]", right.transform.parent.gameObject.name);
                Assert.Equal(StereoTargetEyeMask.Left, left.stereoTargetEye);
                Assert.Equal(StereoTargetEyeMask.Right, right.stereoTargetEye);
                Assert.Equal(i / 2f, left.rect.x, 5);
                Assert.Equal(left.rect, right.rect);
            }
            // Each eye sits 0.031 out from the head and each camera group 0.1 toward the other
            // side. Near is needed because the stub's == is approximate while Equals is exact.
            Near(new Vector3(-0.031f, 0, 0), Find("Camera_Delegate_L").localPosition);
            Near(new Vector3(0.031f, 0, 0), Find("Camera_Delegate_R").localPosition);
            Near(new Vector3(0.1f, 0, 0), Find("[Left_Camera]").localPosition);
            Near(new Vector3(-0.1f, 0, 0), Find("[Right_Camera]").localPosition);
        }

        [Fact]
        public void PassiveStereoSplitsEachScreensRectIntoALeftAndARightHalf()
        {
            // Each screen's half of the viewport is split again: left cameras at x 0 and 0.5,
            // right ones at 0.25 and 0.75, all 0.25 wide.
            MultiplyChannelManager manager = Rig(Config(2, Local, "1,2", Screen("0,0,2"), Screen("0,0,2")));

            Camera[] cameras = manager.GetComponentsInChildren<Camera>();
            for (int i = 0; i < 2; ++i)
            {
                Assert.Equal(2 * i / 4f, cameras[i].rect.x, 5);
                Assert.Equal((2 * i + 1) / 4f, cameras[i + 2].rect.x, 5);
                Assert.Equal(0.25f, cameras[i].rect.width, 5);
                Assert.Equal(0.25f, cameras[i + 2].rect.width, 5);
            }
        }

        [Fact]
        public void UpdateGivesEachCameraTheOffAxisMatrixOfItsEyeThroughItsScreen()
        {
            // The screen faces +x, 2 to the right of the eye and 1 ahead, so the eye sits 1 to the
            // right of its centre.
            MultiplyChannelManager manager = Rig(Config(0, Local, "1", Screen("2,0,1", "0,0.7071068,0,0.7071068")));
            manager.gameObject.SendMessage("Update");

            Camera camera = manager.GetComponentsInChildren<Camera>()[0];
            Matrix4x4 m = camera.projectionMatrix;
            // Traced through MatrixHelper.CalMatrix, the eye in the screen's frame is at (1, 0,
            // -2), giving near 2, left -3, right 1, bottom -1 and top 1. So m00 = 2·2/4 = 1, m02 =
            // (1 - 3)/4 = -0.5 and m11 = 4/2 = 2, and with the camera's far plane of 1000, m22 =
            // -1002/998 and m23 = -4000/998.
            Assert.Equal(1f, m.m00, 5);
            Assert.Equal(2f, m.m11, 5);
            Assert.Equal(-0.5f, m.m02, 5);
            Assert.Equal(0f, m.m12, 5);
            Assert.Equal(-1002f / 998, m.m22, 5);
            Assert.Equal(-4000f / 998, m.m23, 4);
            Assert.Equal(-1f, m.m32);
            // The camera takes its screen's rotation and faces the same way.
            Assert.Equal(new Quaternion(0, 0.7071068f, 0, 0.7071068f), camera.transform.localRotation);
        }

        [Fact]
        public void UpdateInActiveStereoGivesEachCameraTheMatrixOfItsOwnEye()
        {
            MultiplyChannelManager manager = Rig(Config(1, Local, "1", Screen("0,0,2")));
            manager.gameObject.SendMessage("Update");

            Camera[] cameras = manager.GetComponentsInChildren<Camera>();
            // The left eye at x -0.031 sees the 4-wide screen from left -1.969 to right 2.031, so
            // m02 = 0.062/4 = 0.0155. The right eye mirrors it, and m00 = 2·2/4 = 1 with the
            // screen 2 ahead.
            Assert.Equal(0.0155f, cameras[0].GetStereoProjectionMatrix(Camera.StereoscopicEye.Left).m02, 5);
            Assert.Equal(-0.0155f, cameras[1].GetStereoProjectionMatrix(Camera.StereoscopicEye.Right).m02, 5);
            Assert.Equal(1f, cameras[1].GetStereoProjectionMatrix(Camera.StereoscopicEye.Right).m00, 5);
        }

        [Fact]
        public void PMSetterSetsItsCamerasMatricesAndOnlyWarnsWhenAReferenceIsMissing()
        {
            MultiplyChannelManager manager = Scene();
            GameObject screen = new GameObject("Screen");
            screen.transform.localPosition = new Vector3(0, 0, 2);
            screen.transform.localScale = new Vector3(4, 2, 1);
            GameObject cameraObj = new GameObject("Camera");
            // The setter is wired by hand to eyes at ±0.031 and a 4 by 2 screen 2 ahead. With no
            // configuration loaded, the first Update writes one projectionMatrix whose m02 of
            // 0.0155 matches the left eye.
            MC_PMSetter setter = cameraObj.AddComponent<MC_PMSetter>();
            setter.leftCameraObj = Eye(-0.031f);
            setter.rightCameraObj = Eye(0.031f);
            setter.screenObj = screen;
            setter.targetCamera = cameraObj.AddComponent<Camera>();

            cameraObj.SendMessage("Update");
            Assert.Equal(0.0155f, setter.targetCamera.projectionMatrix.m02, 5);

            manager.displayMode = MCE_DisplayMode.ActiveStereo;
            manager.stereoFocalLength = 0.2f;
            cameraObj.SendMessage("Update");
            Matrix4x4 left = setter.targetCamera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left);
            Matrix4x4 right = setter.targetCamera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right);
            Assert.Equal(0.0155f, left.m02, 5);
            // In active stereo each eye gets its own matrix, and m03 of -0.1 and +0.1 is half the
            // 0.2 focal length in opposite directions.
            Assert.Equal(-0.1f, left.m03, 5);
            Assert.Equal(-0.0155f, right.m02, 5);
            Assert.Equal(0.1f, right.m03, 5);

            // With a reference gone the setter only warns, through Debug.LogWarning, which this
            // stub prints to standard error. The error writer is swapped to catch the text and
            // restored in finally, and the matrix from the last good Update stays in place.
            setter.screenObj = null;
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                cameraObj.SendMessage("Update");
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Contains("MC_PMSetter: some parameter is null", log.ToString());
            Assert.Equal(left, setter.targetCamera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left));
        }

        [Fact]
        public void EyesDistanceAndFocalLengthMoveTheEyesAndCameraGroupsOnlyInStereo()
        {
            MultiplyChannelManager manager = Rig(Config(2, Local, "1", Screen("0,0,2")));
            // Setting the properties moves the objects at once: eye distance 0.1 puts each eye
            // 0.05 out, and focal length 0.5 puts each camera group 0.25 toward the other side.
            manager.stereoEyesDistance = 0.1f;
            manager.stereoFocalLength = 0.5f;
            Near(new Vector3(-0.05f, 0, 0), Find("Camera_Delegate_L").localPosition);
            Near(new Vector3(0.05f, 0, 0), Find("Camera_Delegate_R").localPosition);
            Near(new Vector3(0.25f, 0, 0), Find("[Left_Camera]").localPosition);
            Near(new Vector3(-0.25f, 0, 0), Find("[Right_Camera]").localPosition);

            DestroyScene();
            // In normal mode the single Camera_Delegate stays at the head's centre whatever the
            // eye distance.
            manager = Rig(Config(0, Local, "1", Screen("0,0,2")));
            manager.stereoEyesDistance = 0.1f;
            Assert.Equal(Vector3.zero, Find("Camera_Delegate").localPosition);
        }

        [Fact]
        public void CurvatureReachesTheCorrectionsOfCamerasMadeFromThePrefab()
        {
            GameObject prefab = new GameObject("CameraPrefab");
            prefab.AddComponent<Camera>();
            prefab.AddComponent<SurfaceCorrection>();
            // Cameras are made from this prefab, each with its own copy of SurfaceCorrection.
            MultiplyChannelManager manager = Rig(Config(0, Local, "1,2", Screen("0,0,2"), Screen("0,0,2")), prefab);

            // Setting curvature passes the value to each correction and enables it; setting it
            // back to 0 disables them.
            manager.curvature = 0.5f;
            SurfaceCorrection[] corrections = manager.GetComponentsInChildren<SurfaceCorrection>();
            Assert.Equal(2, corrections.Length);
            Assert.All(corrections, c => Assert.Equal(0.5f, c.curvature));
            Assert.All(corrections, c => Assert.True(c.enabled));

            manager.curvature = 0;
            Assert.All(corrections, c => Assert.False(c.enabled));
        }

        [Fact]
        public void ObservationPointMovesTheHeadAndObservationRotationTurnsTheCameras()
        {
            MultiplyChannelManager manager = Rig(Config(0, Local, "1", Screen("0,0,2")));

            // SetObservationPoint moves the head to the given world point.
            manager.SetObservationPoint(new Vector3(1, 0, 0));
            Assert.Equal(new Vector3(1, 0, 0), manager.headObj.transform.position);

            // The angles are Euler degrees, so 90 about y turns the group's forward (0, 0, 1) to
            // (1, 0, 0).
            manager.SetObservationRotation(new Vector3(0, 90, 0));
            Near(new Vector3(1, 0, 0), Find("[Cameras]").localRotation * new Vector3(0, 0, 1));

            DestroyScene();
            manager = Rig(Config(1, Local, "1", Screen("0,0,2")));
            manager.SetObservationRotation(new Vector3(0, 90, 0));
            // In active stereo the turn is checked on each camera's world forward after an Update.
            manager.gameObject.SendMessage("Update");
            Assert.All(manager.GetComponentsInChildren<Camera>(),
                       c => Near(new Vector3(1, 0, 0), c.transform.rotation * new Vector3(0, 0, 1)));
        }

        [Fact]
        public void SwapEyesSwapsTheEyesOfTheCamerasAndOfThePMSetters()
        {
            MultiplyChannelManager manager = Rig(Config(1, Local, "1", Screen("0,0,2")));
            GameObject setterObj = new GameObject("Setter");
            setterObj.transform.SetParent(Find("[Left_Camera]"), false);
            MC_PMSetter setter = setterObj.AddComponent<MC_PMSetter>();

            // After SwapEyes, the setter under [Left_Camera] holds the right delegate as its left
            // eye and the left delegate as its right. After Update, the left camera's m02 becomes
            // -0.0155, the right eye's value, and a second swap restores them.
            manager.SwapEyes();
            Assert.Same(Find("Camera_Delegate_R").gameObject, setter.leftCameraObj);
            Assert.Same(Find("Camera_Delegate_L").gameObject, setter.rightCameraObj);
            manager.gameObject.SendMessage("Update");
            Camera[] cameras = manager.GetComponentsInChildren<Camera>();
            Assert.Equal(-0.0155f, cameras[0].GetStereoProjectionMatrix(Camera.StereoscopicEye.Left).m02, 5);
            Assert.Equal(0.0155f, cameras[1].GetStereoProjectionMatrix(Camera.StereoscopicEye.Right).m02, 5);
            manager.SwapEyes();
            Assert.Same(Find("Camera_Delegate_L").gameObject, setter.leftCameraObj);
        }

        [Fact]
        public void ASecondManagerThrowsAndTheFirstStaysTheInstance()
        {
            MultiplyChannelManager first = Scene();

            // The stub's reflective call passes exceptions through unwrapped, so the exact
            // System.Exception raised while adding the second manager reaches Assert.Throws, which
            // does not accept subclasses.
            Assert.Throws<Exception>(() => new GameObject("Second").AddComponent<MultiplyChannelManager>());
            Assert.Same(first, MultiplyChannelManager.instance);
        }

        [Fact]
        public void BadCamIdsThrowAndAnotherMachinesScreensMakeNoCamera()
        {
            MultiplyChannelManager manager = Scene();

            // cam ids count from 1 over the camera array, so 0 and 2 are out of range for a single
            // screen.
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.LoadJsonOptionFromJObject(Config(0, Local, "0", Screen("0,0,2"))));
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.LoadJsonOptionFromJObject(Config(0, Local, "2", Screen("0,0,2"))));

            // This cluster entry names another machine's address, so Init builds no camera.
            manager.LoadJsonOptionFromJObject(Config(0, "192.0.2.1", "1", Screen("0,0,2")));
            manager.Init();
            Assert.Empty(manager.GetComponentsInChildren<Camera>());
        }

        /// <summary>
        /// Builds the same scene as the example program. headObj and cameraPrefab are set after
        /// AddComponent, whose Awake has already run, and before any configuration is loaded.
        /// </summary>
        static MultiplyChannelManager Scene(GameObject cameraPrefab = null)
        {
            GameObject root = new GameObject("MultiplyChannel");
            GameObject head = new GameObject("Head");
            head.transform.SetParent(root.transform, false);
            MultiplyChannelManager manager = root.AddComponent<MultiplyChannelManager>();
            manager.headObj = head;
            manager.cameraPrefab = cameraPrefab;
            return manager;
        }

        static MultiplyChannelManager Rig(JObject config, GameObject cameraPrefab = null)
        {
            MultiplyChannelManager manager = Scene(cameraPrefab);
            manager.LoadJsonOptionFromJObject(config);
            manager.Init();
            return manager;
        }

        /// <summary>
        /// A destroyed Object compares equal to null, so once the root is gone instance reads as
        /// null and a second call does nothing. Mid-test calls and Dispose can therefore both use
        /// it.
        /// </summary>
        static void DestroyScene()
        {
            if (MultiplyChannelManager.instance != null)
            {
                UnityEngine.Object.DestroyImmediate(MultiplyChannelManager.instance.gameObject);
            }
        }

        /// <summary>
        /// project.stereo is the display mode number (0 normal, 1 active, 2 passive stereo) and
        /// camera is the screen list. The only cluster entry ties an IP to its comma-separated
        /// screen ids.
        /// </summary>
        static JObject Config(int stereo, string ip, string cam, params JObject[] screens)
        {
            return new JObject
            {
                ["project"] = new JObject { ["stereo"] = stereo },
                ["camera"] = new JArray(screens),
                ["cluster"] = new JArray(new JObject { ["ip"] = ip, ["cam"] = cam })
            };
        }

        /// <summary>
        /// Values are comma-separated strings. By default the screen has identity rotation and is 4
        /// by 2, the eye offset camera.position is zero, and every fusion margin is 0.
        /// </summary>
        static JObject Screen(string position, string rotation = "0,0,0,1", string size = "4,2")
        {
            return JObject.Parse("{camera: {position: '0,0,0'}, screen: {position: '" + position + "', rotation: '"
                                 + rotation + "', size: '" + size + "'}, fusion: {fusion_up: 0, fusion_right: 0, "
                                 + "fusion_bottom: 0, fusion_left: 0}}");
        }

        static GameObject Eye(float x)
        {
            GameObject eye = new GameObject("Eye");
            eye.transform.localPosition = new Vector3(x, 0, 0);
            return eye;
        }

        /// <summary>
        /// LINQ First throws InvalidOperationException when no object under the instance has that
        /// name.
        /// </summary>
        static Transform Find(string name)
        {
            return MultiplyChannelManager.instance.GetComponentsInChildren<Transform>().First(t => t.gameObject.name == name);
        }

        static Transform[] Children(string name)
        {
            // Skip(1) drops the named Transform itself, which GetComponentsInChildren lists first.
            return Find(name).GetComponentsInChildren<Transform>().Skip(1).ToArray();
        }

        /// <summary>
        /// Compares with the stub's approximate == (difference shorter than 1e-5), since
        /// Assert.Equal would demand exactly equal floats.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(expected == actual, "expected " + expected + ", got " + actual);
        }
    }
}
