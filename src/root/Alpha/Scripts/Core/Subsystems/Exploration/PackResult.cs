/*
 * One possible expedition outcome: its effect type, the definition it acts on and an amount;
 * ToString gives a one-line log form.
 */
using UnityEngine;

namespace Age.Exploration {
    [System.Serializable]
    public class PackResult {
        public EffectType type;
        public GameElementDefinition def;
        public int value;

        public override string ToString() => $"{type} {(def != null ? def.name : "")} {value}";

    }
}
