/*
 * Abstract MonoBehaviour whose subclasses override two empty hooks: Init, run by the engine's
 * Awake message, and LateSyncUpdate, run by each LateUpdate.
 */
using UnityEngine;

namespace MultiplyChannel
{
    /// <summary>
    /// 旧输入系统的同步脚本基类：Awake 时调用 Init，LateUpdate 时调用 LateSyncUpdate
    /// </summary>
    public abstract class SynchronizeBehavior : MonoBehaviour
    {
        protected virtual void Init()
        {
        }

        protected virtual void LateSyncUpdate()
        {
        }

        void Awake()
        {
            Init();
        }

        void LateUpdate()
        {
            LateSyncUpdate();
        }
    }
}
