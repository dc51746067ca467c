/*
 * Central registry through which player actions reach scene actors. Actors register into spin,
 * click and distance sets according to their action type and class, and Spin, Click and Move check
 * each set against the player's range. Instance looks up the component on the object tagged
 * GameController the first time it is called and then reuses it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerEvents : MonoBehaviour {

	private static PlayerEvents _instance;

	/// <summary>
	/// Sets ignore duplicate registration. One actor can sit in the spin or click set and also in
	/// the distance set.
	/// </summary>
	private HashSet<EventActor> spinActors = new HashSet<EventActor>();
	private HashSet<EventActor> clickActors = new HashSet<EventActor>();
	private HashSet<DistanceActor> distanceActors = new HashSet<DistanceActor>();

	private PlayerMainController player;
	public bool logRegisteredObjects;
	private Vector2 lastDirection = Vector2.zero;

	public static PlayerEvents Instance()
	{
		if (_instance == null)
		{
			_instance = GameObject.FindGameObjectWithTag("GameController").GetComponent<PlayerEvents>();
		}
		return _instance;
	}

	void Start()
	{
		player = Globals.Player;
	}

	public void Register(EventActor actor)
	{
		if (actor.ActionType == ActionType.Spin)
		{
			spinActors.Add(actor);
		}
		if (actor.ActionType == ActionType.Click)
		{
			clickActors.Add(actor);
		}
		if (actor is DistanceActor)
		{
			distanceActors.Add((DistanceActor)actor);
		}
		if (logRegisteredObjects)
		{
			var type = actor is TalkerActor ? "TalkerActor" : "Actor";
			Debug.Log($"Registered {type} {actor.name}");
		}
    }

	public void Unregister(EventActor actor)
    {
		// Removes the actor from both action sets whatever its type. Removing an actor that is
		// absent changes nothing.
		spinActors.Remove(actor);
		clickActors.Remove(actor);
		if (actor is DistanceActor)
		{
			distanceActors.Remove((DistanceActor)actor);
		}
		if (logRegisteredObjects)
		{
			var type = actor is TalkerActor ? "TalkerActor" : "Actor";
			Debug.Log($"Unregistered {type} {actor.name}");
		}
	}

    /// <summary>
    /// Stops at the first enabled, in-range actor whose Act returns true, and the rest are not
    /// tried. HashSet iteration order is not defined.
    /// </summary>
    public bool Spin()
	{
		foreach(var actor in spinActors)
		{
			if (actor.enabled && actor.InActRange(player))
			{
				if (actor.Act())
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool Click()
	{
		foreach (var actor in clickActors)
		{
			if (actor.enabled && actor.InActRange(player))
			{
				if (actor.Act())
                {
					return true;
                }
			}
		}
		// Once no click actor has handled the click, a talker whose trigger is the dialogue now
		// showing gets a turn, so clicking can advance that dialogue.
		if (Globals.TextBoxController.actualDialogueTrigger != null)
		{
            foreach (var actor in distanceActors)
            {
				if (actor is TalkerActor && Globals.TextBoxController.actualDialogueTrigger == (actor as TalkerActor).GetTrigger())
				{
					if (actor.enabled && actor.InActRange(player))
					{
						if (actor.Act())
						{
							return true;
						}
					}
				}
            }
        }
		return false;
    }

    public void Move(bool checkLastDirection = true) {
		
		var currentDirection = Globals.Player.move.GetDirection();
		foreach(var actor in distanceActors)
        {
			// When the direction changed, or the check is off, actors are notified again even if
			// their range status did not change. For example, an actor already marked in range
			// receives OnMovedIn again when the player turns.
			var directionDiffers = !checkLastDirection || currentDirection != lastDirection;
            if (actor.InActRange(player) && (!actor.IsActorInRange() || directionDiffers ))
            {
				actor.OnMovedIn();
            }
            else if (!actor.InActRange(player) && (actor.IsActorInRange() || directionDiffers))
            {
				actor.OnMovedOut();
            }
        }
		
		// Kept for the next Move call to compare against.
		lastDirection = currentDirection;
    }

}
