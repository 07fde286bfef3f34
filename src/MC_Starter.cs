/*
 * At Start, reads the JSON display configuration from the StreamingAssets folder, passes it to the
 * manager's single instance, and then calls Init, which builds the cameras from it.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace MultiplyChannel
{
    /// <summary>
    /// 启动脚本：读取 StreamingAssets 中的显示配置，交给 MultiplyChannelManager 并初始化
    /// </summary>
    public class MC_Starter : MonoBehaviour
    {
        public string configFile = "config.json";   //配置文件名，在Inspector面板设定；完整路径按原样使用

        void Start()
        {
            string path = Path.Combine(Application.streamingAssetsPath, configFile);
            MultiplyChannelManager.instance.LoadJsonOptionFromJObject(JObject.Parse(File.ReadAllText(path)));
            MultiplyChannelManager.instance.Init();
        }
    }
}
