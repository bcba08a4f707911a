// Stand-in for the game (RoR2): a survivor's camera parameters. There is no camera to show here, so
// aim-type requests and parameter overrides are kept (the current parameters follow the
// highest-priority override) and recorded as "camera" events. RequestAimType runs through the
// On.RoR2.CameraTargetParams hook.
using System;
using System.Collections.Generic;
using UnityEngine;
using static StandIn.Hits;

namespace RoR2
{
    [Serializable]
    public struct BlendableVector3
    {
        public Vector3 value;
        public float alpha;
        public BlendableVector3(Vector3 value) { this.value = value; alpha = 1f; }
    }

    [Serializable]
    public struct BlendableFloat
    {
        public float value;
        public float alpha;
        public BlendableFloat(float value) { this.value = value; alpha = 1f; }
    }

    [Serializable]
    public struct CharacterCameraParamsData
    {
        public BlendableVector3 idealLocalCameraPos;
        public BlendableFloat pivotVerticalOffset, fov;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public class CameraRigController : MonoBehaviour
    {
        /// <summary>With no camera following the body, the aim ray is used as it is.</summary>
        public static Ray ModifyAimRayIfApplicable(Ray originalAimRay, GameObject target, out float extraRaycastDistance)
        {
            extraRaycastDistance = 0f;
            return originalAimRay;
        }
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public enum AimType { Standard, FirstPerson, Aura, Sprinting, OverTheShoulder }

        public CharacterCameraParams cameraParams;
        public List<AimRequest> aimRequestStack = new List<AimRequest>();
        List<(int id, CameraParamsOverrideRequest request)> overrides = new List<(int, CameraParamsOverrideRequest)>();
        int nextId = 1;

        public class AimRequest : IDisposable
        {
            public readonly AimType aimType;
            Action<AimRequest> disposeCallback;

            public AimRequest(AimType type, Action<AimRequest> onDispose)
            {
                aimType = type;
                disposeCallback = onDispose;
            }

            public void Dispose()
            {
                Action<AimRequest> callback = disposeCallback;
                disposeCallback = null;
                callback?.Invoke(this);
            }
        }

        public struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public struct CameraParamsOverrideHandle
        {
            internal int id;
        }

        /// <summary>The parameters in effect: the highest-priority override, else the body's own.</summary>
        public CharacterCameraParamsData currentCameraParamsData
        {
            get
            {
                CharacterCameraParamsData data = cameraParams ? cameraParams.data : default;
                float best = float.NegativeInfinity;
                foreach (var o in overrides)
                    if (o.request.priority > best) { best = o.request.priority; data = o.request.cameraParamsData; }
                return data;
            }
        }

        public AimRequest RequestAimType(AimType aimType) =>
            On.RoR2.CameraTargetParams.Invoke_RequestAimType(this, aimType, (self, type) => self.OrigRequestAimType(type));

        AimRequest OrigRequestAimType(AimType aimType)
        {
            var request = new AimRequest(aimType, RemoveRequest);
            aimRequestStack.Add(request);
            StandIn.EventLog.Add("camera", $"{name} aim {aimType}");
            return request;
        }

        public void RemoveRequest(AimRequest request)
        {
            if (aimRequestStack.Remove(request)) StandIn.EventLog.Add("camera", $"{name} aim {request.aimType} ended");
        }

        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            // The transition duration is only logged. The override takes effect at once through
            // currentCameraParamsData, whereas the game blends the camera toward it over that many
            // seconds.
            int id = nextId++;
            overrides.Add((id, request));
            StandIn.EventLog.Add("camera", $"{name} override idealLocalCameraPos {V(request.cameraParamsData.idealLocalCameraPos.value)} priority {N(request.priority)} over {N(transitionDuration)}s");
            return new CameraParamsOverrideHandle { id = id };
        }

        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle overrideHandle, float transitionDuration = 0.2f)
        {
            if (overrides.RemoveAll(o => o.id == overrideHandle.id) > 0)
                StandIn.EventLog.Add("camera", $"{name} override removed over {N(transitionDuration)}s");
            return default;
        }
    }
}
