using UnityEngine;

public enum ResearchTreeInstanceState
{
	DISCOVERED, //Already discovered by this City and unlocked
	REACHABLE,  //Not discovered, but research can start (requirements are met/not needed)
	RESEARCHING, //At least one discovery is in the Planned list
	FUTURE_REACHABLE, //The requirements needed to research are future unlock and not unlocked yet (still locked, but might contain something nice)
	LOCKED, // Child or linked to something that contains a city variable, the requirements are unknown, the City needs to process the state of discovery TECH_STATE
	HIDDEN,
	None,
}
