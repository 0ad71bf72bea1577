/// <summary>
/// Event effect that overrides only its type, reporting EffectType.NONE.
/// </summary>
public class ForceDoesNotSleepPipoEffect : PipoEventEffect {

	public override EffectType EffectType {
		get { return EffectType.NONE; }
	}
}
