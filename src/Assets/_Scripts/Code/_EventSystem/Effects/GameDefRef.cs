/*
 * A serializable reference to a game definition by type and ID, resolved through DefinitionsHelper
 * on each read of GED; a null definition gives type NONE with ID 0, which resolves to null.
 */
using System;
using UnityEngine;

[Serializable]
public class GameDefRef {
    public static int       DEF_ID_GENERIC = 9999;
    public        int       ID;
    public        GameDefinitionType Type;

    public GameDefRef(GameElementDefinition ged) {
        if (ged == null) {
            Type = GameDefinitionType.NONE;
            ID   = 0;
        }
        else {
            Type = ged.DefType;
            ID   = ged.ID;
        }
    }
    
    public GameDefRef(GameDefinitionType type, int id) {
        Type = type;
        ID   = id;
    }

    public GameDefRef(int type, int id) {
        Type = (GameDefinitionType) type;
        ID   = id;
    }

    public GameElementDefinition GED {
        get {
            if (Type == GameDefinitionType.NONE) {
                return null;
            }
            return DefinitionsHelper.GetDefinitionByID(Type, ID);
        }
    }

    Ref<string> SaveKeyRef;

    public override string ToString() {
        return $"{Type}_{ID}";
    }

    /// <summary>
    /// Built once on first read from the numeric type, so type 3 with ID 42 gives 3_42, while
    /// ToString uses the enum name.
    /// </summary>
    public string SaveKey {
        get {
            if (!SaveKeyRef.isSet) {
                SaveKeyRef.Set($"{(int)Type}_{ID}");
            }

            return SaveKeyRef.reference;
        }
    }

    /// <summary>
    /// Get the target as a certain type, will return the generic definition when there is no target.
    /// </summary>
    public T As<T>() where T : GameElementDefinition {
        // A null GED falls back to the definition with ID DEF_ID_GENERIC; a definition of another
        // type gives null from the as cast.
        if (GED == null) return DefinitionsHelper.GetDefinitionByID<T>(DEF_ID_GENERIC);
        return GED as T;
    }
}
