namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	///<summary>
	/// Settings to target a particular GameObject containing a Fsm
	/// Owner: the GameObject owning the FSM
	/// GameObject: define a custom GameObject
	/// FsmComponent: define a fsm component you want to target 
	///</summary>
	public enum ProxyFsmTarget
	{
		/// <summary>
		/// Owner is value zero and so the default for new fields.
		/// </summary>
		Owner,
		GameObject,
		FsmComponent
	}
    
}
