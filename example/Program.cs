// Does the engine's part, as a scene file and the player would: builds the scene, runs a few
// frames through SendMessage, then prints every camera that MultiplyChannelManager made.
using System;
using System.IO;
using MultiplyChannel;
using UnityEngine;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Builds the same scene the tests' Scene helper makes: a root, a Head child stored in
            // the manager's headObj, and the start script on the root beside the manager.
            GameObject root = new GameObject("MultiplyChannel");
            GameObject head = new GameObject("Head");
            head.transform.SetParent(root.transform, false);
            MultiplyChannelManager manager = root.AddComponent<MultiplyChannelManager>();
            manager.headObj = head;
            MC_Starter starter = root.AddComponent<MC_Starter>();
            // Path.GetFullPath makes the argument absolute, and Path.Combine in MC_Starter returns
            // an absolute second path unchanged. The file is therefore read from where the
            // argument points, and with no argument config.json in StreamingAssets is used.
            if (args.Length > 0)
            {
                starter.configFile = Path.GetFullPath(args[0]);
            }
            GameObject input = new GameObject("MessageHandler");
            input.AddComponent<MessageHandler>();

            // Key 0 is put Down before any frame, so the last line shows what the LateUpdate calls
            // made of it.
            MessageHandler.SetKey(0, KeyState.Down);
            // Start reaches only the root's components. There MC_Starter loads the configuration
            // and calls Init, which makes the camera children printed below.
            root.SendMessage("Start");
            // Each frame sends Update to the root first, where the cameras get their projection
            // matrices, and then LateUpdate to the input object, the order an engine frame runs
            // them in.
            for (int frame = 0; frame < 3; ++frame)
            {
                root.SendMessage("Update");
                input.SendMessage("LateUpdate");
            }

            // The search is depth first in child order, so cameras come out in the order their
            // parent groups were made.
            Camera[] cameras = root.GetComponentsInChildren<Camera>();
            Console.WriteLine("{0} camera(s), display mode {1}", cameras.Length, manager.displayMode);
            foreach (Camera camera in cameras)
            {
                Console.WriteLine("{0} in {1}: rect {2}, stereoTargetEye {3}", camera.gameObject.name,
                                  camera.transform.parent.gameObject.name, camera.rect, camera.stereoTargetEye);
                // In active stereo each camera keeps one matrix per eye; the other modes use its
                // single projectionMatrix.
                if (manager.displayMode == MCE_DisplayMode.ActiveStereo)
                {
                    Console.Write("left eye:\n{0}right eye:\n{1}", camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left),
                                  camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right));
                }
                else
                {
                    Console.Write("projection:\n{0}", camera.projectionMatrix);
                }
            }
            Console.WriteLine("key 0 set Down, after a frame: {0}", StatusStorage.s_keys[0].State);
        }
    }
}
