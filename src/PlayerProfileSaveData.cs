/*
 * Profile-wide values that PlayerProfileData serializes as one object under a single key.
 * tiersUnlocked grows on demand, and SetFirstGamePassed copies the static CURRENT_PROFILE_VERSION
 * into profileVersion.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PlayerProfileSaveData
{
    public int unlockProgressionCounter;
    public bool playedOnceThisProfile;
    public float profilePlayTime;
    public int profileVersion;
    public int nWonStories;
    public bool trustedDomain;
    public int trustedDomainIndex;
    public bool tutorialSkipped;
    public int latestAutoNewsSeen;

    public FirstPlayStatus firstPlayStatus;
    public bool WonOnce => nWonStories > 0;

    public List<bool> tiersUnlocked = new List<bool>();
    public List<bool> tutorialsCompleted = new List<bool>();
    public List<ElderStats> ElderStatsList = new List<ElderStats>();

    public static int CURRENT_PROFILE_VERSION = 1;
}
