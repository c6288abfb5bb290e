namespace HelperLibrary
{
    /// <summary>
    /// Page orientation for AdvDataGridView.Print. Auto picks the orientation that needs fewer
    /// pages.
    /// </summary>
    public enum PrintPageOrientation
    {
        Portrait,
        Landscape,
        Auto
    }
}
