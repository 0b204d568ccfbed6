/*
 * Defines three UnityEvent types whose listeners receive an event kind plus either an error code
 * or a message string. The loading and interaction events each nest their own EventType and
 * ErrorCode enums, so the same enum name means a different type inside each class.
 */
using UnityEngine.Events;

namespace CyneLor.Three
{
    public class LoadingEvent : UnityEvent<LoadingEvent.EventType, LoadingEvent.ErrorCode>
    {
        /// <summary>
        /// Codes step by 100 and are set explicitly, so adding or reordering members does not
        /// change existing numbers.
        /// </summary>
        public enum ErrorCode
        {
            None = 0,
            JsonFailed = 100,
            ObjFailed = 200,
            MaterialFailed = 300,
        }

        public enum EventType
        {
            ObjsReady = 0,
            MaterialsReady = 1,
            AllReady = 2,
            Error = 3,
        }
    }

    public class InteractionEvent : UnityEvent<InteractionEvent.EventType, InteractionEvent.ErrorCode>
    {
        public enum ErrorCode
        {
            None = 0,
            NoSelectedMaterial = 100,
            NoSelectedDecal = 200,
            FabricColorFailed = 300,
            FabricNormalFailed = 400,
            DecalColorFailed = 500,
            NoModelToHide = 600,
            NoMatchedAccessory = 700,
        }

        public enum EventType
        {
            MaterialSelected = 0,
            DecalSelected = 1,
            FabricColorChanged = 2,
            FabricNormalChanged = 3,
            DecalReady = 4,
            DecalPut = 5,
            Error = 6,
        }
    }

    public class MessageEvent : UnityEvent<MessageEvent.EventType, string>
    {
        public enum EventType
        {
            PotentialAccessorySelected = 0,
        }
    }
}
