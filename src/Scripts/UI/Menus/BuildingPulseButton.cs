using System.Linq;

/// <summary>
/// This is a tiny button on the right side of the top UI bar that can pulse all buildings (mostly used when planning)
/// </summary>
public class BuildingPulseButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        var bs = Game.I.buildingsHandler.ActivableBuildings().Where(b => b.HasAnySpecialState());
        Game.I.buildingsHandler.Pulse(bs);
        return;
    }
}
