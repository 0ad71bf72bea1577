using System;

using UnityEngine;

using System.Runtime.CompilerServices;



//Rules: dates do not have extra letters or punctual characters
//if prefixed anything else than numbers... not valid

public enum TagLinkType
{
    Self,
    Connection,
    Action,
    Colony,
    NONE,
}
