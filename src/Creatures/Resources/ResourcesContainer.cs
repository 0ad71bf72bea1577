/*
 * Tracks the stock of one resource type as a current value, an amount reserved for pending use and
 * the amount added since the last daily reset. All three live in SaveData, so saving only needs
 * that object. Reserve holds stock without removing it, CommitReserved later takes it from both
 * current and reserved, and Unreserve releases it. Available is current minus reserved.
 */
using UnityEngine;
using System.Linq;

[System.Serializable]
public class ResourcesContainer
{
	/// <summary>
	/// defid ties saved values back to the ResourceType ID.
	/// </summary>
	public class SaveData
	{
		public int defid;
		public int currentValue;
		public int addedValue;
		public int reservedValue;
		public bool discoveredOnce;
        public bool DisabledAsFood;
        public bool DisabledAsFood_Creatures;
    }

    public static bool ALL_VERBOSE = false;
    /// <summary>
    /// A constant false, so every log guarded by VERBOSE is skipped.
    /// </summary>
    public bool VERBOSE => false;

    public SaveData saveData = new SaveData();
    public int currentValue { get => saveData.currentValue; set => saveData.currentValue = value; }
    public int addedValue { get => saveData.addedValue; set => saveData.addedValue = value; }
    public int reservedValue { get => saveData.reservedValue; set => saveData.reservedValue = value; }
    public bool discoveredOnce { get => saveData.discoveredOnce; set => saveData.discoveredOnce = value; }

    private ResourceType resType;

    public ResourcesContainer(ResourceType _resType)
    {
        resType = _resType;
        saveData.defid = resType.ID;
        // Clear leaves addedValue as it is; only ClearToday resets it.
        Clear();
        return;
    }

    public void Add(int amount, bool forceImmediate = false)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("Res {0} add {1}", resType, amount));

        resType.SetEncountered();

        int prevValue = currentValue;
        // The new value is whatever CheckAgainstCap returns; if it turns 8 + 5 into 10, only 2
        // counts as added.
        currentValue = Game.I.resourcesHandler.CheckAgainstCap(prevValue, amount, resType);
        int realDifference = currentValue - prevValue;

        // forceImmediate keeps the gain out of addedValue, so CurrentWithoutAdded already includes
        // it.
        if (!forceImmediate)
        {
            addedValue += realDifference;
        }

        if (VERBOSE) Debug.Log(string.Format("NEW VALUES {0}: Current {1}, Reserved {2}, Added {3} Available {4}", resType, currentValue, reservedValue, addedValue, Available));
    }

    public void Reserve(int amount)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("Res {0} reserve {1}", resType, amount));
        // Checks Available, so stock that is already reserved cannot be reserved twice.
        if (!Has(amount))
        {
            if (VERBOSE) Debug.LogError(string.Format("Trying to reserve more than available for {0}", resType));
            return;
        }

        reservedValue += amount;
        if (VERBOSE) Debug.Log(string.Format("Res {0} total reserved {1} total available {2} current: {3}", resType, reservedValue, Available, currentValue));
    }

    public void Unreserve(int amount)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("Res {0} unreserve {1}", resType, amount));
        if (!HasReserved(amount))
        {
            if (VERBOSE) Debug.LogError(string.Format("Trying to unreserve more than reserved for {0}", resType));
            return;
        }

        reservedValue -= amount;
        if (VERBOSE) Debug.Log(string.Format("Res {0} total reserved {1} total available {2} current: {3}", resType, reservedValue, Available, currentValue));
    }

    public void CommitReserved(int amount)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("Res {0} commit {1} from reserved", resType, amount));
        // With current 10 and reserved 4, committing 3 gives current 7 and reserved 1; Available
        // stays at 6.
        if (amount > reservedValue)
        {
            if (VERBOSE) Debug.LogError(string.Format("Trying to commit more than reserved for {0}", resType));
            return;
        }

        currentValue -= amount;
        reservedValue -= amount;
        if (VERBOSE) Debug.Log(string.Format("Res {0} total reserved {1} total available {2} current: {3}", resType, reservedValue, Available, currentValue));
    }

    public void RemoveDirectly(int amount)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("Res {0} remove {1}", resType, amount));
        // Unlike Reserve, a shortfall does not stop the removal: the amount is still taken from
        // current and added, so either can drop below zero.
        if (!Has(amount)) if (VERBOSE) Debug.LogError(string.Format("Trying to remove directly more than available for {0}", resType));

        currentValue -= amount;
        addedValue -= amount;
        if (VERBOSE) Debug.Log(string.Format("Res {0} total reserved {1} total available {2} current: {3}", resType, reservedValue, Available, currentValue));
    }

    public void Clear()
    {
        currentValue = 0;
        reservedValue = 0;
        discoveredOnce = false;
    }

    /// <summary>
    /// Current is kept; only the daily reservation and added counters reset.
    /// </summary>
    public void ClearToday()
    {
        if (VERBOSE && (currentValue > 0 || reservedValue > 0)) Debug.Log(string.Format("Res {0} clear today (current is {1})", resType, currentValue));
        reservedValue = 0;
        addedValue = 0;
    }

    public int Available
    {
        get
        {
            return currentValue - reservedValue;
        }
    }

    /// <summary>
    /// Value before today's additions; current 12 with 5 added gives 7.
    /// </summary>
    public int CurrentWithoutAdded => currentValue - addedValue;

    public void ForceCurrentValue(int v)
    {
        if (VERBOSE) Debug.Log(string.Format("Res {0} forced value to {1}", resType, v));
        currentValue = v;
    }

    public ResourceType ResourceType
    {
        get
        {
            return resType;
        }
    }

    public bool Has(int amount)
    {
        return Available >= amount;
    }

    public bool HasReserved(int amount)
    {
        return reservedValue >= amount;
    }

    public override string ToString()
    {
        return string.Format("{0} current: {1} of which reserved: {2} and added {3}", ResourceType.name, currentValue, reservedValue, addedValue);
    }
}
