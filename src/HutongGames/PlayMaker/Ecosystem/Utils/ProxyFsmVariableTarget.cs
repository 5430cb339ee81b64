namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	///<summary>
	/// Settings to attach the Fsm component.
	/// Owner: the GameObject owning the FSM
	/// GameObject: define a custom GameObject
	/// GlobalVariable: represent a global FsmVariable, not attached to any particular FSM
	/// FsmComponent: define a fsm component you want to target 
	///</summary>
	public enum ProxyFsmVariableTarget
	{
		Owner,
		GameObject,
		/// <summary>
		/// GlobalVariable needs no GameObject or component, since the variable belongs to no FSM.
		/// </summary>
		GlobalVariable,
		FsmComponent
	}
}
