/*
 * Three empty subclasses that reuse the tooltip behaviour under different type names.
 */
using UnityEngine;

public class OnHoverTooltip : OnHoverTooltipKey
{
}

public class OnHoverTooltipKey : OhTooltip
{
}

public class OnHoverTooltipText : OhTooltip
{
    
}
