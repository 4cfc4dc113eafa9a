namespace BraviLia
{
    /// <summary>
    /// Locate command that picks an alignment line or arc, selects it and its alignment, then
    /// starts post placement along it.
    /// </summary>
    internal class DrawPostAlignmentLocate : DSPAlignmentLocate
    {
        protected override string CommandName => "Place Sign Post Along Alignment";

        protected override Bentley.Interop.MicroStationDGN.IPrimitiveCommandEvents PlacementCommand()
        {
            return new DrawPostAlignment();
        }
    }
}
