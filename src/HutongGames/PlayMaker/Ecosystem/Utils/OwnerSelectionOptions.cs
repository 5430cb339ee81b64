namespace HutongGames.PlayMaker.Ecosystem.Utils
{
    ///<summary>
    /// Settings to attach to a particular GameObject.
    /// Owner: the GameObject owning the FSM
    /// SpecifyGameObject: define a custom GameObject
    ///</summary>
    public enum OwnerSelectionOptions
    {
        /// <summary>
        /// Owner is value zero, so new fields default to it.
        /// </summary>
        Owner,
        SpecifyGameObject
    }
}
