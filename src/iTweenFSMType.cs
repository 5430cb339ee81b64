/// <summary>
/// Unity saves enum fields as integers, so add new types only at the end.
/// </summary>
public enum iTweenFSMType
{
    // All the action types (can only call stop/complete)
    all,
    // all the individual types (can call each individual action)
    move,
    rotate,
    scale,
    shake,
    position,
    value,
    // the look animation is slightly different and has no parameters
    look
}
