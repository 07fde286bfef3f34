using UnityEngine;

namespace MultiplyChannel
{
    /// <summary>
    /// 融合设置组件，对屏幕融合区进行渐变处理
    /// </summary>
    public class FusionSetter : MonoBehaviour
    {
    }
}
