/*
 * A combination door driven by WeightMechanism plates. Each pressed plate adds its value to input
 * through putInput. When input equals the solution, or reaches its length without matching, the
 * result is only flagged, and it is applied when a plate calls didMoveOut. Opening disables the
 * plates, re-sorts the door sprites, sets a variable and fires DoEvent, and Update raises each
 * door in turn. An error sets another variable, clears input and resets the plates. The solved
 * state is saved and restored, and the restore skips the animation.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

public class WeightPuzzleDoor : MonoBehaviour, ISaveable, IVariableReferencer{
    [Header("Customizable")]
    public string desiredOutput;
    public bool invertSolution;

    public int sortingOrderOffsetWhenOpen;
    public float doorsOpeningDuration = 1.5f;
    public float doorsOpeningOffset = .15f;
    public float YWhenOpenedOffset = 1.5f; 
    public string sortingLayerWhenOpen = "Unit";
    string input;

    /// <summary>
    /// Filled in Awake from the WeightMechanism components under buttonsContainer.
    /// </summary>
    List<WeightMechanism> buttons = new List<WeightMechanism>();

    [Header("Resources")]
    public GameObject[] doors;
    public Sprite[] symbolList;
    public GameObject buttonsContainer;
    public AudioClip pressedButtonClip;
    AudioSource audioSource;

    [Header("When Wrong")]
    public string turnVarToTrueIfWrong;
    public AudioClip wrongComboAudioClip;

    [Header("When Opens")]
    public string turnVarToTrueIfCorrect;
    public AudioClip correctComboAudioClip;
    public UnityEvent DoEvent;

    Collider2D mCollider;
    bool isOpened;
    float startY;

    float doorTimeElapsed;

    void Update() {
        if(!isOpened) return;
        if(openAnimationEnded) return;

        doorTimeElapsed += Time.deltaTime;
        
        int openedDoorsCounter = 0;

        for(int i = 0; i < doors.Length; i++) {
            var door = doors[i];
            var pos_ = door.transform.position; 

            // Doors are staggered: door i starts doorsOpeningOffset * i seconds later. Example
            // with the defaults: door 2 starts at 0.3 s, and at 1.05 s t is 0.5.
            float t = (doorTimeElapsed - (doorsOpeningOffset*i)) / doorsOpeningDuration;
      
            if (t > 1) {
                // A finished door is set to the open height every frame until all doors are done.
                door.transform.position = new Vector3 (pos_.x, startY + YWhenOpenedOffset, pos_.z);

                // Get rid of Collider
                if(mCollider != null)
                    mCollider.enabled = false;

                openedDoorsCounter++;
            } 
            else if(t < 0){
                // Do not change, is still waiting to move
            }
            else {
                // t * t makes the rise slow at first. At t 0.5 with the default offset the door is
                // startY + 0.375.
                float y = Mathf.Lerp(startY, startY + YWhenOpenedOffset, t * t);
                door.transform.position = new Vector3(pos_.x, y, pos_.z);
            }
        }

        // Logic for open animation
        if(openedDoorsCounter == doors.Length){
            openAnimationEnded = true;
        }
    }

    bool shouldError;
    bool shouldOpen;
    bool openAnimationEnded;

    void Awake() {
        int i = 0;
        foreach (GameObject door in doors) {
            // startY is written for each door and ends up as the last door's Y, which all doors
            // then use as their base. Doors are therefore expected to share one starting height.
            startY = door.transform.position.y;
            // Each door's child symbol comes from the digit at the same position in desiredOutput,
            // not in the reversed solution. Example: "231" gives door 0 symbolList[2].
            // desiredOutput therefore needs a digit at every door's index.
            door.GetComponentInChildIgnoreSelf<SpriteRenderer>().sprite = symbolList[ouputAsInt(i)];
            i++;
        }

        foreach (WeightMechanism mechanism in buttonsContainer.GetComponentsInChildren<WeightMechanism>()) {
            buttons.Add(mechanism);
        }

        mCollider = GetComponent<Collider2D>();
    }

    public void putInput(string lastInput){
        // Every input shakes the camera and plays the press sound, including the one that
        // completes the code.
        Globals.CameraManager.Shake(2);

        PlaySound(pressedButtonClip);

        input += lastInput;

        if(input.Equals(getSolution())){
            OpenWhenMoveOut();
        }

        // Errors that occoured when no button were on.
        else if(!getSolution().StartsWith(input, StringComparison.Ordinal) && input.Length == getSolution().Length){
            ErrorWhenMoveOut();
        }
    }

    private void PlaySound(AudioClip clip){
        // The AudioSource is fetched on the first sound and then reused.
        if(audioSource == null)
            audioSource = GetComponent<AudioSource>();
        audioSource.PlayOneShot(clip);
    }

    private void ErrorWhenMoveOut() {
        // Wait until a button is removed to play the error sound.
        shouldError = true;
    }

    private void OpenWhenMoveOut() {
        // Wait until a button is removed to open the door.
        shouldOpen = true;
    }

    /// <summary>
    /// Called by plates that stay down when the player steps off. It applies whichever outcome is
    /// pending and then clears both flags, so each outcome fires once.
    /// </summary>
    public void didMoveOut(){
        if(shouldOpen) {
            EffectuateOpen();
        }
        if(shouldError) {
            EffectuateError();
        }
        
        shouldError = false;
        shouldOpen = false;
    }

    protected int CalcSortingOrder (SpriteRenderer renderer) {
	    if (renderer != null) {
		    // The offset is added before the negation, so lower sprites get higher orders and a
		    // larger offset gives a lower order. Example: min.y 3.4 with offset 2 gives -5.
		    return -Mathf.RoundToInt (renderer.bounds.min.y + sortingOrderOffsetWhenOpen);
		}
	    return 0;
    }

    private void EffectuateOpen(bool playSound = true){
        if(playSound)
            PlaySound(correctComboAudioClip);

        isOpened = true;

        foreach (var button in buttons) {
            button.isPressable = false;
        }

        foreach (GameObject door in doors) {
            // Sort order
            var doorRenderer = door.GetComponent<SpriteRenderer>();
            var sortOrder = CalcSortingOrder(doorRenderer);
            doorRenderer.sortingOrder = sortOrder;
            doorRenderer.sortingLayerName = sortingLayerWhenOpen;
            // The symbol draws one order above its door. First requires the door to have a child
            // SpriteRenderer besides its own.
            var renderer = door.GetComponentsInChildren<SpriteRenderer>().Where(renderer => renderer != doorRenderer).First();
            renderer.sortingOrder = sortOrder + 1;
            renderer.sortingLayerName = sortingLayerWhenOpen;
        }

        SetVarTrue(turnVarToTrueIfCorrect);

        // DoEvent may be null, so it is invoked only if set.
        DoEvent?.Invoke();
    }

    private void SetVarTrue(string varName){
        Globals.Variables.SetBool(varName, true);
    }

    private void EffectuateError(){
        PlaySound(wrongComboAudioClip);
        SetVarTrue(turnVarToTrueIfWrong);

        Debug.Log("Error");
 
        // input is cleared and every plate is reset so the player can try again from scratch.
        input = "";

        foreach (WeightMechanism mechanism in buttons){
            mechanism.Reset();
        }
    }

    public string getSolution(){
        if(!invertSolution){
            return desiredOutput;
        } else {
            // Example: "123" becomes "321".
            char[] charArray = desiredOutput.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
    }

    int ouputAsInt(int index){
        // Returns the digit at index, or -1 when the index is out of range or the character is not
        // a digit.
        if(index >= 0 && index < desiredOutput.Length){
            int val = -1;
            bool succ = int.TryParse(desiredOutput[index]+"", out val);
            if(succ) { 
                return val;
            }
        }
        return -1;
    }

    #region Save and Load

	/// <summary>
	/// This uses startY, so it needs Awake to have run first.
	/// </summary>
	public void LoadFromObject(object obj, string saveFileVersion) {
		var castObj = obj.CastLoadedObjectTo<SaveableSystem.WeightPuzzleDoorSaveStruct>();

        // openAnimationEnded is set first so Update never animates, and the doors are placed
        // directly. EffectuateOpen(false) skips only the sound; it still sets the variable and
        // fires DoEvent.
        if(castObj.solved){
            openAnimationEnded = true;
            EffectuateOpen(false);


            // Get rid of Collider
            if(mCollider != null)
                    mCollider.enabled = false;

            // Transform position
            for(int i = 0; i < doors.Length; i++) {
                var door = doors[i];
                var pos_ = door.transform.position; 

                // Transform to to open position
                door.transform.position = new Vector3 (pos_.x, startY + YWhenOpenedOffset, pos_.z);
            }   
        }
	}

	/// <summary>
	/// Only whether the door is open is saved. Partial input is not kept.
	/// </summary>
	public object GetSaveStructObject() {
		return new SaveableSystem.WeightPuzzleDoorSaveStruct{
            solved = isOpened
        };
	}

    public Type GetSaveStructType() {
        return typeof(SaveableSystem.WeightPuzzleDoorSaveStruct);
    }

	#endregion

	public MonoBehaviour GetComponentReference() => this;

	/// <summary>
	/// Lists the two variable names this door sets to true, one for a correct and one for a wrong
	/// combination.
	/// </summary>
	public List<VariableReference> GetVariableReferences() {
		List<VariableReference> variables = new List<VariableReference>();
		            
		variables.AddPlainVariableToList(turnVarToTrueIfCorrect, this);
		variables.AddPlainVariableToList(turnVarToTrueIfWrong, this);

		return variables;
	}
}
