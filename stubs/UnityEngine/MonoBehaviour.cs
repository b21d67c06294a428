// Stand-in for UnityEngine.MonoBehaviour (Unity engine), written from the game's calls.
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Engine.Pick(Engine.Methods(GetType(), methodName), value, value != null);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            return Coroutine.Start(this, Engine.Call(this, m, value) as IEnumerator, methodName);
        }

        public void StopCoroutine(IEnumerator routine) => Stop(c => c.routine == routine);
        public void StopCoroutine(Coroutine routine) => Stop(c => c == routine);
        public void StopCoroutine(string methodName) => Stop(c => c.method == methodName);
        public void StopAllCoroutines() => Stop(c => true);

        void Stop(System.Func<Coroutine, bool> which)
        {
            foreach (var c in Engine.coroutines)
                if (c.owner == this && which(c)) c.done = true;
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0);

        /// <summary>
        /// This stub takes any repeat rate, so a negative one runs once and a tiny positive one
        /// fires every frame, while Unity throws a UnityException for a nonzero rate of 0.00001 or
        /// less.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (this) Engine.invokes.Add(new Invocation { owner = this, method = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke()
        {
            foreach (var i in Engine.invokes) if (i.owner == this) i.cancelled = true;
        }

        public void CancelInvoke(string methodName)
        {
            foreach (var i in Engine.invokes) if (i.owner == this && i.method == methodName) i.cancelled = true;
        }

        public bool IsInvoking() => Engine.invokes.Any(i => i.owner == this && !i.cancelled);
        public bool IsInvoking(string methodName) => Engine.invokes.Any(i => i.owner == this && !i.cancelled && i.method == methodName);
    }
}
