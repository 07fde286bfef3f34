/*
 * Builds, from the parsed JSON configuration, the list of camera and virtual-screen settings that
 * this machine must drive. The constructor first asks get_camera_ids which camera numbers the
 * "cluster" entries assign to any local IPv4 address. For each number it reads the matching entry
 * of the "camera" array and turns that entry's comma-separated strings into Unity vectors and a
 * quaternion with the private parse helpers. The array is built once, in the order the ids were
 * found, and is exposed through the getter-only cameraScreenPairs.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;
using Utility;
using UnityEngine;
namespace MultiplyChannel
{
    /// <summary>
    /// 此类解析JSON中关于摄像机和屏幕的信息，并且以CameraScreenPair数组的形式提供接口，供其他脚本使用
    /// </summary>
    class MC_OptionReader
    {
        /// <summary>
        /// Filled once by the constructor with one pair per camera id matched to this machine, so
        /// it is empty when no cluster entry matches a local address.
        /// </summary>
        public CameraScreenPair[] cameraScreenPairs
        {
            get { return _cs_pair; }
        }

        CameraScreenPair[] _cs_pair;

        public MC_OptionReader(JObject root)
        {
            var camera_arr = root["camera"] as JArray;
            CameraScreenPair cs_tmp_pair;
            List<CameraScreenPair> cs_list = new List<CameraScreenPair>();
            // Camera ids are 1-based: id 1 reads camera_arr[0] and id 3 reads camera_arr[2]. An id
            // listed twice yields two identical pairs.
            foreach(int camid in get_camera_ids(root["cluster"] as JArray))
            {
                int c_no = camid - 1;

                var camera_info = camera_arr[c_no]["camera"] as JObject;
                cs_tmp_pair.camera_pos = vec3_parseFromString((camera_info["position"]).ToString());

                var screen_info = camera_arr[c_no]["screen"] as JObject;
                cs_tmp_pair.screen_pos = vec3_parseFromString((screen_info["position"]).ToString());
                cs_tmp_pair.screen_rot = quat_parseFromString((screen_info["rotation"]).ToString());
                var scr_tmp = vec2_parseFromString((screen_info["size"]).ToString());
                // The screen size becomes its scale, with z fixed at 1. MultiplyChannelManager
                // assigns this as the screen's localScale, and MC_PMSetter passes scale.x and
                // scale.y to MatrixHelper.CalMatrix as the screen's width and height.
                cs_tmp_pair.screen_scale = new Vector3(scr_tmp.x, scr_tmp.y, 1);
                cs_tmp_pair.fusion_para = vec4_fromFusion(camera_arr[c_no]["fusion"] as JObject);
                cs_list.Add(cs_tmp_pair);
                
            }
            _cs_pair = cs_list.ToArray();
        }

        /// <summary>
        /// Collects the camera numbers assigned to this machine. Each cluster entry whose "ip" text
        /// equals one of the local IPv4 addresses contributes its "cam" list. Ids keep cluster
        /// order and are not de-duplicated.
        /// </summary>
        public List<int> get_camera_ids(JArray cluster_v)
        {
            List<int> camids = new List<int>();                 // 返回若干个 cameraId
            string[] ips;
            NetHelper.GetIpv4Address(out ips);// 得到所有本地 IP
            
            foreach (JObject item in cluster_v)
            {
                for(int i = 0; i < ips.Length; i++)
                {
                    if ((item["ip"]).ToString().Equals(ips[i]))
                    {
                        int v;
                        // The cam string is split on commas, and int.TryParse accepts surrounding
                        // spaces and drops pieces that are not integers, so "1, x, 3" gives 1 and
                        // 3.
                        string[] tmps = (item["cam"]).ToString().Split(',');
                        foreach (string tmp in tmps)
                        {
                            if (int.TryParse(tmp, out v))           // cam: "1 , 2, 3" 取出可以解析成int型的cam号
                            {
                                camids.Add(v);
                            }
                        }
                    }
                }
            }
            return camids;
        }
        
        /// <summary>
        /// Maps the fusion object to x = up, y = right, z = bottom and w = left, reading each value
        /// as an integer.
        /// </summary>
        private static Vector4 vec4_fromFusion(JObject _jo)
        {
            return new Vector4(_jo.Value<int>("fusion_up"),
                               _jo.Value<int>("fusion_right"),
                               _jo.Value<int>("fusion_bottom"),
                               _jo.Value<int>("fusion_left"));
        }

        /// <summary>
        /// Reads "x,y". With fewer than two parts it returns zero; extra parts are ignored.
        /// float.Parse uses the invariant culture and throws on bad text.
        /// </summary>
        private static Vector2 vec2_parseFromString(string str)
        {
            Vector2 vec2 = Vector2.zero;
            string[] strs = str.Split(',');
            if (strs.Length >= 2)
            {
                vec2.x = float.Parse(strs[0], CultureInfo.InvariantCulture);
                vec2.y = float.Parse(strs[1], CultureInfo.InvariantCulture);
            }
            return vec2;
        }

        /// <summary>
        /// Parses "x,y,z" with the invariant culture. Fewer than three parts gives Vector3.zero,
        /// extra parts are ignored, and non-numeric text makes float.Parse throw.
        /// </summary>
        private static Vector3 vec3_parseFromString(string str)
        {
            Vector3 vec3 = Vector3.zero;
            string[] strs = str.Split(',');
            if (strs.Length >= 3)
            {
                vec3.x = float.Parse(strs[0], CultureInfo.InvariantCulture);
                vec3.y = float.Parse(strs[1], CultureInfo.InvariantCulture);
                vec3.z = float.Parse(strs[2], CultureInfo.InvariantCulture);
            }
            return vec3;
        }

        /// <summary>
        /// Parses "x,y,z,w" in that component order. With fewer than four parts it falls back to
        /// Quaternion.identity rather than an all-zero quaternion. The values are stored as given,
        /// without normalisation.
        /// </summary>
        private static Quaternion quat_parseFromString(string str)
        {
            Quaternion quat = Quaternion.identity;
            string[] strs = str.Split(',');
            if (strs.Length >= 4)
            {
                quat.x = float.Parse(strs[0], CultureInfo.InvariantCulture);
                quat.y = float.Parse(strs[1], CultureInfo.InvariantCulture);
                quat.z = float.Parse(strs[2], CultureInfo.InvariantCulture);
                quat.w = float.Parse(strs[3], CultureInfo.InvariantCulture);
            }
            return quat;
        }
    }
}
