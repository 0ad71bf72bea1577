using System;

namespace Age.Exploration {
    // What an exploration pack costs: a number of resources or creatures of a definition.
    [Serializable]
    public class PackCost {
        public GameElementDefinition def;
        public int number;
    }
}
