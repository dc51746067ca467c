/*
 * Declares a volcanic state that adds no members to CoolGuyVolcanicState.
 */
using UnityEngine;

public class CoolGuy_Volcanic_IdleLoGuard : CoolGuyVolcanicState
{

}
