// Stand-in for Unity's Animator, AnimatorStateInfo and StateMachineBehaviour: no animation clips, one
// state that plays in a loop of a second; parameters are remembered, and the state machine
// behaviours hear the state being entered, updated each frame and left.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float normalizedTime) { this.normalizedTime = normalizedTime; }

        /// <summary>Loops played in the state: the integer part counts finished loops.</summary>
        public float normalizedTime { get; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>A MonoBehaviour here (a Behaviour in Unity) so that the player loop runs it each frame.</summary>
    public class Animator : MonoBehaviour
    {
        /// <summary>The length of the one state's loop, in seconds.</summary>
        const float StateLength = 1f;

        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        readonly List<StateMachineBehaviour> entered = new List<StateMachineBehaviour>();
        float stateTime;

        public float speed { get; set; } = 1f;

        /// <summary>A trigger stays set, as in Unity when no transition consumes it (GetBool reads it).</summary>
        public void SetTrigger(string name) => parameters[name] = true;

        public void SetBool(string name, bool value) => parameters[name] = value;

        public bool GetBool(string name) => parameters.TryGetValue(name, out var value) && value;

        /// <summary>The behaviour of that type on the state machine: made on first ask, then kept.</summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            var found = behaviours.OfType<T>().FirstOrDefault();
            if (found == null)
            {
                found = ScriptableObject.CreateInstance<T>();
                behaviours.Add(found);
            }
            return found;
        }

        AnimatorStateInfo StateInfo => new AnimatorStateInfo(stateTime / StateLength);

        /// <summary>Enabling the animator restarts its state, as Unity does.</summary>
        void OnEnable() => stateTime = 0f;

        void OnDisable()
        {
            foreach (var b in entered.ToList()) b.OnStateExit(this, StateInfo, 0);
            entered.Clear();
        }

        void Update()
        {
            stateTime += Time.deltaTime * speed;
            foreach (var b in behaviours.ToList())
            {
                if (!entered.Contains(b))
                {
                    entered.Add(b);
                    b.OnStateEnter(this, StateInfo, 0);
                }
                b.OnStateUpdate(this, StateInfo, 0);
            }
        }
    }
}
