/*
 * Lists the FsmVariable type choices. Members number implicitly from zero, so Any is 0 and Enum is
 * 15, and reordering them changes their numbers.
 */
using System;

namespace HutongGames.PlayMaker.Ecosystem.Utils
{
    ///<summary>
    ///Represent the type of an FsmVariable
    ///</summary>
    public enum VariableSelectionChoice
    {
        Any,
        Float,
        Int,
        Bool,
        GameObject,
        String,
        Vector2,
        Vector3,
        Color,
        Rect,
        Material,
        Texture,
        Quaternion,
        Object,
        Array,
        Enum
    }
}
