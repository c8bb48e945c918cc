// Stand-in for the engine's Animator and NavMeshAgent (UnityEngine). The controller asset is not
// here: the host hands the animator an AnimatorTable (state lengths, trigger transitions from a
// state or from any state, and the state that follows one that has played through); the animator
// moves normalizedTime on with game time and changes state by that table. The agent moves its
// transform straight towards its destination at its speed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash;
        public float normalizedTime;
    }

    /// <summary>What the controller asset would give: states by full path name.</summary>
    public class AnimatorTable
    {
        internal readonly string m_entry;
        internal readonly Dictionary<int, float> m_lengths = new Dictionary<int, float>();
        internal readonly Dictionary<int, string> m_names = new Dictionary<int, string>();
        internal readonly List<KeyValuePair<int, KeyValuePair<int, int>>> m_onTrigger = new List<KeyValuePair<int, KeyValuePair<int, int>>>();
        internal readonly Dictionary<int, int> m_then = new Dictionary<int, int>();
        public const string AnyState = null;

        public AnimatorTable(string entryState) { m_entry = entryState; State(entryState, 1f); }
        /// <summary>A state and the seconds it takes to play through once.</summary>
        public AnimatorTable State(string name, float length)
        {
            m_lengths[Animator.StringToHash(name)] = length;
            m_names[Animator.StringToHash(name)] = name;
            return this;
        }
        /// <summary>The trigger leads from the state (or from any state, with AnyState) to another.</summary>
        public AnimatorTable On(string from, string trigger, string to)
        {
            int f = from == null ? 0 : Animator.StringToHash(from);
            m_onTrigger.Add(new KeyValuePair<int, KeyValuePair<int, int>>(f, new KeyValuePair<int, int>(Animator.StringToHash(trigger), Animator.StringToHash(to))));
            if (!m_lengths.ContainsKey(Animator.StringToHash(to))) State(to, 1f);
            return this;
        }
        /// <summary>Once the state has played through, the next one follows.</summary>
        public AnimatorTable Then(string state, string next)
        {
            m_then[Animator.StringToHash(state)] = Animator.StringToHash(next);
            if (!m_lengths.ContainsKey(Animator.StringToHash(next))) State(next, 1f);
            return this;
        }
    }

    public class Animator : Behaviour
    {
        AnimatorTable m_table;
        int m_state;
        float m_stateTime;
        readonly HashSet<int> m_triggers = new HashSet<int>();
        readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();

        public AnimatorTable table
        {
            get { return m_table; }
            set { m_table = value; m_state = Animator.StringToHash(value.m_entry); m_stateTime = 0; m_triggers.Clear(); }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_triggers.Add(id); }
        public void SetFloat(int id, float v) { m_floats[id] = v; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_floats.TryGetValue(id, out v) ? v : 0f; }
        public void SetBool(string name, bool v) { m_bools[StringToHash(name)] = v; }
        public bool GetBool(string name) { bool v; return m_bools.TryGetValue(StringToHash(name), out v) && v; }
        /// <summary>The current state's full path name.</summary>
        public string CurrentStateName { get { string n = null; if (m_table != null) m_table.m_names.TryGetValue(m_state, out n); return n; } }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            float len = Length(m_state);
            return new AnimatorStateInfo
            {
                fullPathHash = m_state,
                normalizedTime = len > 0 ? m_stateTime / len : 1f
            };
        }
        /// <summary>Transitions are instant, so there is never a next state.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) { return new AnimatorStateInfo(); }

        float Length(int state) { float l; return m_table != null && m_table.m_lengths.TryGetValue(state, out l) ? l : 1f; }

        internal void Advance(float dt)
        {
            if (!enabled || m_table == null) return;
            foreach (var t in m_table.m_onTrigger)
                if ((t.Key == 0 || t.Key == m_state) && m_triggers.Contains(t.Value.Key))
                {
                    m_triggers.Remove(t.Value.Key);
                    m_state = t.Value.Value; m_stateTime = 0;
                    return;
                }
            m_stateTime += dt;
            int next;
            if (m_stateTime >= Length(m_state) && m_table.m_then.TryGetValue(m_state, out next))
            {
                m_stateTime -= Length(m_state);
                m_state = next;
            }
        }
    }

    public class NavMeshAgent : Behaviour
    {
        Vector3 m_destination;
        bool m_hasDestination, m_stopped;
        public float speed = 3.5f, baseOffset;
        public bool pathPending { get { return false; } }
        public Vector3 destination { get { return m_destination; } set { SetDestination(value); } }
        public bool SetDestination(Vector3 target) { m_destination = target; m_hasDestination = true; return true; }
        public float remainingDistance { get { return m_hasDestination ? Flat(m_destination - transform.position).magnitude : 0f; } }
        public bool isStopped { get { return m_stopped; } set { m_stopped = value; } }
        public void Stop() { m_stopped = true; }
        public void Resume() { m_stopped = false; }
        static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0, v.z); }

        internal void Advance(float dt)
        {
            if (!enabled || m_stopped || !m_hasDestination) return;
            Vector3 to = Flat(m_destination - transform.position);
            float dist = to.magnitude;
            if (dist <= 1e-4f) return;
            Vector3 step = to / dist * Mathf.Min(speed * dt, dist);
            transform.position += step;
            transform.rotation = Quaternion.LookRotation(to);
        }
    }
}
