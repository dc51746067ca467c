/*
 * Moves the object by an offset over a time span and can hold the player in cutscene mode until
 * the move ends. The string overload splits its input on spaces into x, y, time and blockPlayer,
 * reading them through the Utils parsers, and passes them on.
 */
using UnityEngine;

public class EasyAnimationActions : MonoBehaviour
{
    #region loader methods

    public void MoveByOffset(string parametersString)
    {
        string[] parameters = parametersString.Split(' ');
        float x=0;
        float y=0;
        float time=0;
        bool blockPlayer = false;
        Utils.TryParsePxToUnits(parameters, 0, out x);
        Utils.TryParsePxToUnits(parameters, 1, out y);
        Utils.TryParseMsToSeconds(parameters, 2, out time);
        Utils.TryParseBool(parameters, 3, out blockPlayer);

        MoveByOffset(x, y, time, blockPlayer);
    }

    #endregion

    public void MoveByOffset(float x, float y, float time, bool blockPlayer)
    {
        if (blockPlayer)
        {
            Globals.Player.SetCutsceneMode(true);
        }

        // An EasySpriteAnimation on the object is switched on, so it plays during the move.
        if (GetComponent<EasySpriteAnimation>())
        {
            GetComponent<EasySpriteAnimation>().enabled = true;
        }

        // no need to store
        Anims.Move(this, transform.position, transform.position + new Vector3(x, y, 0), time, false, blockPlayer ? ResetDialogueMode : null);
    }

    void ResetDialogueMode()
    {
        Globals.Player.SetCutsceneMode(false);
    }

}
