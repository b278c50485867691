namespace IXMETEC.Characters
{
    /// <summary>
    /// Movement of an NPC: standing still, walking its patrol points, or following a target.
    /// </summary>
    public enum NPCState { IDLE, PATROL, FOLLOW }
}
