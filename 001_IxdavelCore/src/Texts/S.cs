namespace Ixdavel.Core.Texts
{
    /// <summary>
    /// Keys of texts looked up by key (the plug-in's App.Get). The texts themselves are hidden like
    /// the other key catalogues (see README, "Hidden strings"): each key is only its own name, and
    /// a lookup reads as the empty string.
    /// </summary>
    public static class S
    {
        public const string Closed = nameof(Closed);
        public const string Cottage = nameof(Cottage);
        public const string EditRange = nameof(EditRange);
        public const string EditingPanelOpened = nameof(EditingPanelOpened);
        public const string FocusedPlaceOutsideAnyPole = nameof(FocusedPlaceOutsideAnyPole);
        public const string Main = nameof(Main);
        public const string PoleNotFoundRange = nameof(PoleNotFoundRange);
        public const string PoleNotFoundStep = nameof(PoleNotFoundStep);
        public const string RangeSeparator = nameof(RangeSeparator);
        public const string RightClickAfterYoureDoneToSave = nameof(RightClickAfterYoureDoneToSave);
    }
}
