// What completes an achievement (AchievementDefinition.logic, read by name from the achievements sheet).
public enum AchievementCheckLogic
{
	Disabled,
	StoryStarted, NewElder, ReachWinter, FindBoon, GoodEvent, LoseDeadlyEvent, LoseGame,
	ApocalypseSeen, ApocalypseReached, ApocalypseCompleted,
	Page1, Page2, Page3, Page4, Page5,
	Dilemma_Trust, Dilemma_Doubt, CureTerrified, Build_Warehouses, CSS_All,
	Class_Encounter, Job_Encounter, Vip_Encounter,
	FullAgepedia, FullBuildings, FullTree, Memories, Records, Stats,
	Win_Matus, Win_Captain, Win_Shaman, Win_Randolph, Win_Santa, Win_China, Win_NoLostEvents, Win_Idiot,
}
