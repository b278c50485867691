namespace IXMETEC.UI
{
    /// <summary>
    /// Display of a Timer: shown when it starts, hidden when it ends, and given the seconds left
    /// out of the total on every frame it runs.
    /// </summary>
    public interface ITimerUI
    {
        void ShowUI();
        void HideUI();
        void SetSeconds(float seconds, float total);
    }
}
