namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	///<summary>
	/// Settings to send an event to a particular Fsm attached to a particular GameObject.
	/// Owner: the GameObject owning the FSM
	/// GameObject: define a custom GameObject
	/// BroadCast all: will send the event to _all_ loaded fsms across your systems
	/// FsmComponent: define a fsm component you want to send the event to 
	///</summary>
	public enum ProxyEventTarget
	{
		/// <summary>
		/// Owner is zero and therefore the default. BroadCastAll is the only choice that targets
		/// more than one FSM.
		/// </summary>
		Owner,
		GameObject,
		BroadCastAll,
		FsmComponent
	}
}
