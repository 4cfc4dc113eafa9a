using System;

namespace BraviLia
{
    /// <summary>
    /// While an instance is alive ORDSignsApp.ElementChangedInModel ignores element changes, as
    /// it does during a placement command; Dispose restores the earlier state.
    /// </summary>
    public class SuspendElementEventHandler : IDisposable
    {
        private readonly bool wasPlacementCmd;

        public SuspendElementEventHandler()
        {
            wasPlacementCmd = PeltelinSigns.IsPlacementCmd;
            PeltelinSigns.IsPlacementCmd = true;
        }

        public void Dispose()
        {
            PeltelinSigns.IsPlacementCmd = wasPlacementCmd;
        }
    }
}
