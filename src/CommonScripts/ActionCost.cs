/*
 * A serializable action cost made of a resource list and a turn count that defaults to 1.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ActionCost {
    public List<Resource> Resources;
    public int Turns = 1;
}
