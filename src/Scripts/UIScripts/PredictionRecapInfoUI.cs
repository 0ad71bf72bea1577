/// <summary>
/// Fills a recap panel from one event prediction. On every call it spawns effect, traits, class
/// image and turn widgets from their spawners, then sets the class sprite, arrival day and
/// available name. Effects and traits are filled only when the prediction also predicted the event
/// itself.
/// </summary>
public class PredictionRecapInfoUI : GameUIElement
{
    public void SetPrediction(EventPrediction prediction)
    {
        this.effectRecapUI = this.effectRecapSpawner.SpawnAndGet<EffectRecapUI>();
        this.traitsAreaUI = this.traitsAreaSpawner.SpawnAndGet<TraitsAreaUI>();
        this.classUI = this.classUISpawner.SpawnAndGet<ClassImageUI>();
        this.turnUI = this.turnUISpawner.SpawnAndGet<TurnUI>();
        this.classUI.botClassImage.sprite = prediction.eventClass.GetLargeFulfilledClassSprite();
        this.turnUI.SetDay(prediction.DayOfArrival);
        this.nameTextUI.Text = prediction.GetAvailablePrettyName();
        if (prediction.PredictedAlsoTheEvent())
        {
            this.effectRecapUI.SetEffectsFromEventLogic(prediction.EventLogic, false, false, null);
            this.traitsAreaUI.AssignTraits(prediction.Event.AllTraits.r);
        }
    }

    public PrefabSpawner effectRecapSpawner;

    public PrefabSpawner traitsAreaSpawner;

    public PrefabSpawner classUISpawner;

    public PrefabSpawner turnUISpawner;

    private EffectRecapUI effectRecapUI;

    private TraitsAreaUI traitsAreaUI;

    private ClassImageUI classUI;

    private TurnUI turnUI;

    public TextUI nameTextUI;
}
