namespace Teeth
{
    public enum RunPhase { Playing, Closing, Dying, Victory, Results }

    // Хранится в истории забегов числом.
    public enum RunOutcome { HeartsLost, RingClosed, BossKilled, Abandoned }
}
