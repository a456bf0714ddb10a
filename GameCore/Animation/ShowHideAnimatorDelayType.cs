namespace GameCore {
    /// <summary>
    /// How a ShowHideAnimator's show delay is taken: as it is, or times its (parent's) sibling index.
    /// </summary>
    public enum ShowHideAnimatorDelayType {
        Constant,
        BySiblingIndex,
        ByParentSiblingIndex,
    }
}
