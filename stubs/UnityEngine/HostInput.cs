// The host API of the engine stand-in (input and physics part): used only by the start program and tests, never by the game.
namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Presses or releases a key; the next frame sees GetKeyDown/GetKeyUp.</summary>
        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);

        /// <summary>A touch seen by Input during the next frame; Physics2D.GetRayIntersectionAll at its point then hits exactly the colliders under.</summary>
        public static void Touch(TouchPhase phase, Vector2 screenPos, params Collider2D[] under) => Input.AddTouch(phase, screenPos, under);

        /// <summary>other hits target: OnCollisionEnter2D(Collision2D) on target's components.</summary>
        public static void SendCollision(GameObject target, Collider2D other)
        {
            Vector2 a = target.transform.position, b = other.transform.position;
            var c = new Collision2D
            {
                collider = other,
                otherCollider = target.GetComponent<Collider2D>(),
                contacts = new[] { new ContactPoint2D { point = (a + b) / 2 } },
            };
            target.SendMessage("OnCollisionEnter2D", c, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>other enters target's trigger and stays a physics step: OnTriggerEnter2D, then OnTriggerStay2D(Collider2D) on target's components.</summary>
        public static void SendTrigger(GameObject target, Collider2D other)
        {
            target.SendMessage("OnTriggerEnter2D", other, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnTriggerStay2D", other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
