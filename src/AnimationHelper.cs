/*
 * Spawns the character model under this object, hangs mount points and touchable hit objects on
 * named bones, and decides which animation the model's AnimationManager should play next. Each
 * frame, Update turns a press and release on the same touch object into a trigger taken from the
 * current setup. While the idle clip is current, Update also counts idle loops and then starts a
 * random or rare idle animation. Trigger and the idle logic work the same way: a countdown drawn
 * from a range decides when a rare variant replaces the ordinary one. Awake must run before
 * Trigger or CurrentState is used, because it sets currentSetup and animMan.
 */
using UnityEngine;

public class AnimationHelper : MonoBehaviour {

    #region enums
    [System.Serializable]
    public class PrefabArray {
        public GameObject[] Prefabs;
    }

    /// <summary>
    /// Count is not a real area. It sizes TouchBoneNames and TouchObjects, so adding an area before
    /// Count grows both arrays.
    /// </summary>
    public enum ETouchArea {
        Head,
        Spine,
        Count
    }
    #endregion

    #region public members
    [System.NonSerialized]
    public ScaleformUI sfUI;
    public Camera TouchCamera;
    [System.NonSerialized]
    public bool IsTouchable = true;

    public GameObject[] MivilinModels;
    public int MivilinModelNum;
    public AnimationSetup[] animSetups;

    public string layerName;

    public GameObject GroundMount;

    [System.NonSerialized]
    public AnimationManager animMan;

    /// <summary>
    /// Entry i is looked up for mount slot i, which GetMount reads by the EMountType value. Slot 0
    /// ignores its name when GroundMount is set.
    /// </summary>
    public string[] MountNames = new string[6];

    public string[] TouchBoneNames = new string[ETouchArea.Count.ToInt()];
	
	[System.NonSerialized]
	public ELevelType LevelType;

	[System.NonSerialized]
	public bool Impatient;
    #endregion

    private GameObject hitObject;

    /// <summary>
    /// The setter always clears Impatient, even when the value does not change. On a real change it
    /// makes the state's IdleAnimations entry the idle state, records a clip length and redraws
    /// both idle countdowns. Because _currentState starts at Count, the first assignment of any
    /// real state always runs this. A state with no idle entry only has its value stored.
    /// </summary>
    public EMivilinState CurrentState 
    {
        get 
        {
            return _currentState;
        }
        set
        {
			Impatient = false;

            if(_currentState != value)
            {
                if(currentSetup.IdleAnimations.Length > value.ToInt())
                {
                    animMan.animIdleState = currentSetup.IdleAnimations[value.ToInt()];// Stay in current Idle State
                    animMan.PlayAnimation(animMan.animIdleState, true);
				
                    // Reads the length of the Animation component's default clip. This becomes the
                    // unit the idle timer counts in.
                    idleLength = animMan.animation.clip.length;
                    idleTimer = 0.0f;
                    // Integer Random.Range excludes its max, so the +1 makes max reachable. A
                    // range of 2..4 gives 2, 3 or 4 idle loops.
                    idleRandomCount = Random.Range(currentSetup.IdleRandomRange.min, currentSetup.IdleRandomRange.max + 1);
                    idleRandomRareCount = Random.Range(currentSetup.IdleRandomRareRange.min, currentSetup.IdleRandomRareRange.max + 1);
                }
                
                _currentState = value;   
            }
        }
    }

    public GameObject MivilinModel 
    {
        get
        {
            return Mivilin;
        }
    }

	//------------------------------------------------------------------
	protected void Awake () 
	{
        // Forced to 0, so the first entry of animSetups, MivilinModels and TouchPrefabs is always
        // the one used.
        MivilinModelNum = 0;
        if (MivilinModelNum < animSetups.Length)
        {
            currentSetup = animSetups[MivilinModelNum];
        }

        if(MivilinModelNum < MivilinModels.Length)
        {
            // Spawned at this object's pose and parented to it. Mounts and touch objects are then
            // looked up on this instance, not on the prefab.
            Mivilin = Object.Instantiate(MivilinModels[MivilinModelNum], transform.position, transform.rotation) as GameObject;
            Mivilin.transform.parent = transform;

			// keeping the mivilin local scale even though this may be overriden per mivilin
			Mivilin.transform.localScale = MivilinModels[MivilinModelNum].transform.localScale;
			
            animMan = Mivilin.GetComponent<AnimationManager>();
            PopulateMounts(Mivilin);
            PopulateTouch(Mivilin);
        }

        // Runs after the model and its touch objects are parented, so the recursive change also
        // puts them on the named layer.
        int layer = LayerMask.NameToLayer(layerName);
        RecursivelyChangeLayer(this.gameObject, layer);

		// Rare idle animations start disabled for the state at index 2. SetDisabledIdleRandomRare
		// can change this later.
		idleRandomRareDisabled[2] = true;

        // Seeds a countdown per trigger slot. Slots whose range is 0..0, or that have no range
        // entry, stay at 0, so their first rare-capable Trigger plays the rare animation at once.
        for(int i = 0; i < triggerCount.Length; ++i)
        {
            if (currentSetup.TriggeredRareRange != null && i < currentSetup.TriggeredRareRange.Length)
            {
                if (currentSetup.TriggeredRareRange[i].min != 0 || currentSetup.TriggeredRareRange[i].max != 0)
                {
                    triggerCount[i] = Random.Range(currentSetup.TriggeredRareRange[i].min, currentSetup.TriggeredRareRange[i].max);
                }
            }
        }
    }// end Awake

    void Start()
	{
        sfUI = GameData.Instance.GetComponent<ScaleformUI>();
	}
    //------------------------------------------------------------------
    public Transform GetMount(EMountType mountType)
    {
        // Returns null and logs when the type is past the array or no transform was found for it.
        if((int)mountType >= MountObjects.Length || MountObjects[(int)mountType] == null)
        {
            Debug.Log("No Mount Object Assigned to: " + mountType);
            return null;
        }
        return MountObjects[(int)mountType];
    }

    private void PopulateMounts(GameObject model)
    {
        for(int i =0; i < MountNames.Length; ++i)
        {
            // Slot 0 takes the GroundMount transform instead of searching for a bone.
            if(i == 0 && GroundMount != null)
            {
                MountObjects[0] = GroundMount.transform;
            }
            else
            {
                Transform bone = FindBone(model.transform, MountNames[i]);
            
                // FindBone returns the root it was given on a miss, so comparing against
                // model.transform detects a missing bone.
                if(bone != null && bone != model.transform)
                {
                    MountObjects[i] = bone;
                }
                else
                {
                    Debug.Log("No Mount Object Found with name: " + MountNames[i]);
                    MountObjects[i] = null;
                }
            }
        }
    }

    private void PopulateTouch(GameObject model)
    {
        // Prefabs is indexed by touch area, so a non-empty list needs at least
        // TouchBoneNames.Length entries. A null prefab or an empty bone name skips that area.
        if (TouchPrefabs != null && MivilinModelNum < TouchPrefabs.Length && TouchPrefabs[MivilinModelNum].Prefabs.Length > 0)
        {
            for (int i = 0; i < TouchBoneNames.Length; ++i)
            {
                if (TouchPrefabs[MivilinModelNum].Prefabs[i] != null && !string.IsNullOrEmpty(TouchBoneNames[i]))
                {
                    Transform bone = FindBone(model.transform, TouchBoneNames[i]);
                    if (bone != null)
                    {
                        // Spawned at the bone's pose and parented to it so it follows the
                        // animation. The prefab's local position is then reapplied as an offset
                        // from the bone.
                        TouchObjects[i] = Object.Instantiate(TouchPrefabs[MivilinModelNum].Prefabs[i], bone.position, bone.rotation) as GameObject;
                        TouchObjects[i].transform.parent = bone;
                        TouchObjects[i].transform.localPosition = TouchPrefabs[MivilinModelNum].Prefabs[i].transform.localPosition;
                        // keeping the scale of touch object in case it's set up to be inverse of part it's attached to
                        TouchObjects[i].transform.localScale = TouchPrefabs[MivilinModelNum].Prefabs[i].transform.localScale;
                    }
                    else
                    {
                        Debug.LogError("No Touch Bone Object Found with name: " + TouchBoneNames[i]);
                    }
                }
            }
        }
    }
    #region touchconfig
    // touch
    public PrefabArray[] TouchPrefabs;
    #endregion

    #region recurring logic (Trigger, etc)

    private EMivilinState _currentState = EMivilinState.Count;

    private AnimationSetup currentSetup;

    private GameObject Mivilin;

    /// <summary>
    /// Filled by PopulateMounts and read by GetMount. Its size matches MountNames.
    /// </summary>
    private Transform[] MountObjects = new Transform[6];

    /// <summary>
    /// Holds the spawned hit objects. Update compares a touched collider's object against these to
    /// find the touch area.
    /// </summary>
    private GameObject[] TouchObjects = new GameObject[ETouchArea.Count.ToInt()];

    /// <summary>
    /// Countdown per trigger slot. When it reaches 0 and the slot has rare animations, the next
    /// Trigger plays a rare one.
    /// </summary>
    int[] triggerCount = new int[13];

    // RandomRare toggles
    bool[] idleRandomRareDisabled = new bool[13];

    /// <summary>
    /// Seconds per idle loop. idleTimer counts seconds while idle, idleRandomCount is the number of
    /// loops before a random animation, and idleRandomRareCount is the number of random animations
    /// before a rare one.
    /// </summary>
    private float idleLength;
    private float idleTimer;
    private int idleRandomCount;
    private int idleRandomRareCount;
    #endregion
    //------------------------------------------------------------------
    public void Trigger(EMivilinAnimTrigger trigger, bool interruptible = true, bool rareConditionMet = true, bool playImmediate = false)
	{
        // Does nothing unless the setup has at least one ordinary animation for this trigger. A
        // rare variant is only tried once that holds.
        if (animMan != null && currentSetup != null && currentSetup.TriggeredAnimations.Length > trigger.ToInt() && 
            currentSetup.TriggeredAnimations[trigger.ToInt()] != null && currentSetup.TriggeredAnimations[trigger.ToInt()].anims.Length > 0)
        {
            // Example: if the countdown is 3, the next three triggers play ordinary animations
            // (3→2→1→0). The fourth finds 0, plays a rare animation and redraws the countdown from
            // TriggeredRareRange. Passing rareConditionMet as false forces the ordinary path.
            if (rareConditionMet && triggerCount[trigger.ToInt()] <= 0
                && currentSetup.TriggeredRareAnimations.Length > trigger.ToInt()
                && currentSetup.TriggeredRareAnimations[trigger.ToInt()].anims.Length > 0)
            {
                if (currentSetup.TriggeredRareRange != null && currentSetup.TriggeredRareRange.Length > trigger.ToInt())
                    triggerCount[trigger.ToInt()] = Random.Range(currentSetup.TriggeredRareRange[trigger.ToInt()].min, currentSetup.TriggeredRareRange[trigger.ToInt()].max + 1);

                animMan.PlayAnimation(currentSetup.TriggeredRareAnimations[trigger.ToInt()].GetRandomAnim(), true, WrapMode.Once, interruptible);
            }
            else
            {
                if (currentSetup.TriggeredRareAnimations.Length > trigger.ToInt()
                    && currentSetup.TriggeredRareAnimations[trigger.ToInt()].anims.Length > 0)
                {
                    // Only counts down for triggers that have rare variants, so the other slots
                    // stay untouched.
                    triggerCount[trigger.ToInt()]--;
                }

                AnimationManager.LorvalorAnimState rta = currentSetup.TriggeredAnimations[trigger.ToInt()].GetRandomAnim();
                animMan.PlayAnimation(rta, true, WrapMode.Once, interruptible, playImmediate);
            }
        }
	}// end Trigger

    
    /// <summary>
    /// Depth-first search by exact name. When nothing below parent matches, it returns parent
    /// itself. The recursive check therefore compares names rather than testing for null.
    /// </summary>
    Transform FindBone(Transform parent, string boneName)
    {
        foreach(Transform bone in parent)
        {
            if(bone.name == boneName)
            {
                return bone;
            }
            else
            {
                Transform bone2 = FindBone(bone, boneName);
                
                if(bone2.name == boneName)
                {
                    return bone2;
                }
            }
        }

        return parent;
    }// end FindBone

    /// <summary>
    /// Returns the enabled state with the greatest weight, with ties going to the first one met.
    /// Returns an empty string when animMan is missing or no state is enabled.
    /// </summary>
    public string GetCurrentAnimationName()
    {
        string name = string.Empty;

        if(animMan != null)
        {
            float w = -1.0f;

            foreach(AnimationState state in animMan.animation)
            {
                if(state.enabled && state.weight > w)
                {
                    name = state.name;
                    w = state.weight;
                }
            }
        }

        return name;
    }

    void RecursivelyChangeLayer(GameObject gameObj, int layer)
    {
        gameObj.layer = layer;

        for (int i = 0; i < gameObj.transform.childCount; i++)
        {
            RecursivelyChangeLayer(gameObj.transform.GetChild(i).gameObject, layer);
        }
    }// end RecursivelyChangeLayer
    #region item logic

    public void ClearLorvalorItem()
    {
    }// end ClearLorvalorItem
    #endregion
    //------------------------------------------------------------------
    public void SetDisabledIdleRandomRare(EMivilinState state, bool setting)
    {
        idleRandomRareDisabled[state.ToInt()] = setting;
    }

    void Update ()
	{
        #region touch logic
        if (TouchCamera != null)
        {
            // A press remembers the collider under the pointer within 30 units. Only the release
            // decides whether anything fires.
            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = TouchCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit = new RaycastHit();

                if (Physics.Raycast(ray, out hit, 30.0f))
                {
                    hitObject = hit.collider.gameObject;
                }
            }

            // A release fires only if touching is allowed, a press hit something and no level
            // window or popup is showing.
            if (IsTouchable && Input.GetMouseButtonUp(0) && hitObject != null && sfUI != null &&
                !sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows) && !sfUI.IsPopupActive() &&
				!sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
            {
                Ray ray = TouchCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit = new RaycastHit();

                // The release must hit the same object as the press, so dragging off the object
                // cancels the touch.
                if (Physics.Raycast(ray, out hit, 30.0f) && hit.collider.gameObject != null && 
                    hitObject.Equals(hit.collider.gameObject))
                {
                    for (int i = 0; i < TouchObjects.Length; ++i)
                    {
                        if (TouchObjects[i] != null && TouchObjects[i].Equals(hitObject))
                        {
                            // The trigger row is chosen by LevelType, with row 0 used when
                            // LevelType is past the rows. Touch area i then picks the trigger
                            // inside that row.
                            if (LevelType.ToInt() < currentSetup.TouchTriggers.Length)
                            {
                                if (i < currentSetup.TouchTriggers[LevelType.ToInt()].Triggers.Length)
                                {
                                    Trigger(currentSetup.TouchTriggers[LevelType.ToInt()].Triggers[i]);
                                }
                            }
                            else if (currentSetup.TouchTriggers.Length > 0 && i < currentSetup.TouchTriggers[0].Triggers.Length)
                            {
                                Trigger(currentSetup.TouchTriggers[0].Triggers[i]);
                            }
                            break;
                        }
                    }                    
                }
				hitObject = null;// clear regardless of hit or not as long as we get the if statement where there is an animation about to be triggered
            }
        }
        #endregion

        #region random animation logic
        // Runs only while the idle clip is the current state. A random animation makes
        // currAnimState differ, so the timer pauses until idle resumes.
        if (currentSetup != null && currentSetup.IdleRandomAnimations.Length > CurrentState.ToInt() &&
            currentSetup.IdleRandomAnimations[CurrentState.ToInt()].anims.Length > 0 &&
            animMan.currAnimState == animMan.animIdleState)
        {
            // random animation logic
            idleTimer += Time.deltaTime;
            // Example: a 2 s idle clip and a count of 3 start a random animation once more than 6
            // s of idle have passed.
            if (idleTimer > idleLength * idleRandomCount)
            {
                idleTimer = 0.0f;
                idleRandomCount = Random.Range(currentSetup.IdleRandomRange.min, currentSetup.IdleRandomRange.max);
                // The rare variant plays when its countdown has reached 0 and this state allows
                // rare animations. The countdown is then redrawn.
                if (!idleRandomRareDisabled[CurrentState.ToInt()] && idleRandomRareCount <= 0 && 
                    currentSetup.IdleRandomRareAnimations.Length > CurrentState.ToInt() &&
                    currentSetup.IdleRandomRareAnimations[CurrentState.ToInt()].anims.Length > 0)
                {
                    idleRandomRareCount = Random.Range(currentSetup.IdleRandomRareRange.min, currentSetup.IdleRandomRareRange.max + 1);
                    animMan.PlayAnimation(currentSetup.IdleRandomRareAnimations[CurrentState.ToInt()].GetRandomAnim());
                }
                else
                {
                    if (!idleRandomRareDisabled[CurrentState.ToInt()] && 
                        currentSetup.IdleRandomRareAnimations.Length > CurrentState.ToInt() &&
                        currentSetup.IdleRandomRareAnimations[CurrentState.ToInt()].anims.Length > 0)
                    {
                        // The countdown only drops for states with rare animations enabled.
                        idleRandomRareCount--;
                    }
                    animMan.PlayAnimation(currentSetup.IdleRandomAnimations[CurrentState.ToInt()].GetRandomAnim());
                }
            }
        }
        #endregion
    }
}
