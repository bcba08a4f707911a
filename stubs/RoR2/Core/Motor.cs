// Stand-in for the game (RoR2 and its KinematicCharacterController): how bodies move on the flat
// ground y = 0. The character motor moves the body by velocity plus root motion each fixed step,
// steers toward moveDirection at the body's acceleration (less in the air), applies gravity, lands
// (logged, with fall damage unless the body ignores it) and takes knockback by mass. The input bank
// holds the aim, the move vector and the button states the host pushes each step.
using KinematicCharacterController;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        internal float ungroundTimer;

        /// <summary>Keeps the body from snapping to the ground for a moment (a jump or launch).</summary>
        public void ForceUnground(float time = 0.1f) => ungroundTimer = time;
        /// <summary>
        /// bypassInterpolation is ignored here and the transform is moved directly; in
        /// KinematicCharacterController the flag also resets the motor's start-of-tick pose, so the
        /// move is not blended from the old position.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true)
        {
            transform.position = position;
            transform.rotation = rotation;
        }
    }
}

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity, rootMotion, moveDirection;
        public float mass = 100f, airControl = 0.25f;
        public int jumpCount;
        public bool disableAirControlUntilCollision;
        public bool isGrounded { get; private set; }

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>() ?? gameObject.AddComponent<KinematicCharacterMotor>();

        void Awake()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb) rb.isKinematic = true;
            CharacterBody body = GetComponent<CharacterBody>();
            float foot = body ? body.footOffset : 0f;
            if (transform.position.y - foot <= 0.01f) { transform.position = new Vector3(transform.position.x, foot, transform.position.z); isGrounded = true; }
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            CharacterBody body = GetComponent<CharacterBody>();
            KinematicCharacterMotor kcm = Motor;
            bool canGround = kcm.ungroundTimer <= 0f;
            kcm.ungroundTimer -= dt;

            Vector3 target = new Vector3(moveDirection.x, 0f, moveDirection.z) * (body ? body.moveSpeed : 7f);
            float accel = body ? body.acceleration : 80f;
            if (!isGrounded) accel = disableAirControlUntilCollision ? 0f : accel * airControl;
            Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), target, accel * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (!isGrounded || !canGround) velocity.y += Physics.gravity.y * dt;

            Vector3 pos = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            float foot = body ? body.footOffset : 0f;
            bool wasGrounded = isGrounded;
            float impactSpeed = -velocity.y;
            isGrounded = false;
            if (pos.y - foot <= 0f)
            {
                pos.y = foot;
                if (velocity.y <= 0f)
                {
                    velocity.y = 0f;
                    isGrounded = canGround;
                }
            }
            transform.position = pos;
            if (isGrounded && !wasGrounded) OnLanded(body, impactSpeed);
        }

        void OnLanded(CharacterBody body, float impactSpeed)
        {
            jumpCount = 0;
            disableAirControlUntilCollision = false;
            StandIn.EventLog.Add("motor", $"{name} landed at {StandIn.Hits.N(impactSpeed)} m/s");
            HealthComponent hc = body ? body.healthComponent : null;
            if (!hc || body.bodyFlags.HasFlag(CharacterBody.BodyFlags.IgnoreFallDamage)) return;
            float excess = impactSpeed - (body.jumpPower + 20f);
            if (excess <= 0f) return;
            // Fall damage is non-lethal: it never takes the last point of health.
            float amount = Mathf.Min(Mathf.Clamp01(excess / 60f) * hc.fullCombinedHealth, hc.combinedHealth - 1f);
            if (amount > 0f) hc.TakeDamage(new DamageInfo { damage = amount, position = body.footPosition, procCoefficient = 0f });
        }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0f) return;
            Vector3 dv = force / mass;
            if (dv.y > 0f) Motor.ForceUnground();
            velocity += dv;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }
    }

    /// <summary>Turns the model toward moveVector (the aim while aiming, else the movement).</summary>
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        public float turnSpeed = 720f;
        float yaw;

        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            set
            {
                if (value.x * value.x + value.z * value.z < 1e-8f) return;
                yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                Apply();
            }
        }

        void FixedUpdate()
        {
            if (moveVector.x * moveVector.x + moveVector.z * moveVector.z > 1e-8f)
            {
                float target = Mathf.Atan2(moveVector.x, moveVector.z) * Mathf.Rad2Deg;
                yaw += Mathf.MoveTowards(0f, Mathf.DeltaAngle(yaw, target), turnSpeed * Time.fixedDeltaTime);
            }
            Apply();
        }

        void Apply() { if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f); }
    }

    /// <summary>Moves a flying body's rigidbody by its root motion.</summary>
    public class RigidbodyMotor : MonoBehaviour
    {
        public Rigidbody rigid;
        public Vector3 moveVector, rootMotion;

        void Awake() { if (!rigid) rigid = GetComponent<Rigidbody>(); }

        /// <summary>
        /// moveVector is never read here, so a flying body moves only by its root motion; the
        /// game's RigidbodyMotor also drives the rigidbody toward moveVector.
        /// </summary>
        void FixedUpdate()
        {
            if (!rigid) return;
            rigid.MovePosition(rigid.position + rootMotion);
            rootMotion = Vector3.zero;
        }
    }

    public class RigidbodyDirection : MonoBehaviour
    {
        public Vector3 aimDirection;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            bool wasDown;
            public bool hasPressBeenClaimed;
            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                if (!newState) hasPressBeenClaimed = false;
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
        public Vector3 moveVector;
        Vector3 _aimDirection = Vector3.forward;
        public Vector3 aimDirection { get => _aimDirection; set { if (value != Vector3.zero) _aimDirection = value.normalized; } }
        public Vector3 aimOrigin { get { CharacterBody b = GetComponent<CharacterBody>(); return b ? b.aimOrigin : transform.position; } }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }
}
