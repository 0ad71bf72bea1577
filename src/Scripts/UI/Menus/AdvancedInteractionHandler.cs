/// <summary>
/// Samples ctrl, shift and alt hold states on each Update call into static flags, read elsewhere as
/// force, advanced and picking modes. ForceActionOn is also true while overrideForceActionOn is
/// set. ManualPickingOn reads CreaturePicker's HasPipHoveringOn.
/// </summary>
public static class AdvancedInteractionHandler
{
    static bool flagForceActionOn;
    public static bool ForceActionOn => flagForceActionOn || overrideForceActionOn;
    static bool flagAdvancedActionOn;
    public static bool AdvancedActionOn => flagAdvancedActionOn;
    static bool flagPickingActionOn;
    public static bool overrideForceActionOn;
    public static bool PickingActionOn => flagPickingActionOn;
    public static bool ManualPickingOn => MonoSingleton<CreaturePicker>.I.HasPipHoveringOn;


    public static bool couldForceActWithHold;

    public static void Update()
    {
        flagForceActionOn = StaticInput.InputKeep(GameInput.ctrl);
        flagAdvancedActionOn = StaticInput.InputKeep(GameInput.shift);
        flagPickingActionOn = StaticInput.InputKeep(GameInput.alt);

    }

}
