/*
 * The host's part of the Unity player: the character beside the board. Its AnimationHelper spawns
 * the character model, hangs touchable objects on its head and spine bones, and picks the clips
 * that the model's AnimationManager plays from its AnimationSetup.
 */
using System;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Builds what "Prefabs/Character Model" loads: a legacy Animation with one blank one-second
    /// clip per LorvalorAnimState name, each clip stored under that same name, and two child bones
    /// named Head and Spine, the names Character lists in TouchBoneNames.
    /// </summary>
    static GameObject CharacterModel()
    {
        GameObject model = Make("Character Model", typeof(Animation), typeof(AnimationManager));
        Animation animation = model.GetComponent<Animation>();
        foreach (string state in Enum.GetNames(typeof(AnimationManager.LorvalorAnimState)))
        {
            animation.AddClip(new AnimationClip { name = state, length = 1f }, state);
        }
        foreach (string bone in new[] { "Head", "Spine" })
        {
            GameObject go = new GameObject(bone);
            go.transform.parent = model.transform;
            // Head sits 0.5 above the model's origin and Spine 0.5 below, so the two bones never
            // share a position.
            go.transform.localPosition = new Vector3(0, bone == "Head" ? 0.5f : -0.5f, 0);
        }
        return model;
    }

    static AnimationSetup.AnimList Anims(params AnimationManager.LorvalorAnimState[] anims)
    {
        return new AnimationSetup.AnimList { anims = anims };
    }

    static void Character(Camera touchCamera, Vector3 position)
    {
        AnimationSetup setup = new AnimationSetup();
        // One AnimList per trigger value below EMivilinAnimTrigger.Count; every slot first gets
        // Happy01 and Happy02, and only then is PokeLaugh overwritten with Dance, so swapping
        // these two steps would lose the Dance entry.
        setup.TriggeredAnimations = new AnimationSetup.AnimList[(int)EMivilinAnimTrigger.Count];
        for (int i = 0; i < setup.TriggeredAnimations.Length; i++)
        {
            setup.TriggeredAnimations[i] = Anims(AnimationManager.LorvalorAnimState.Happy01, AnimationManager.LorvalorAnimState.Happy02);
        }
        setup.TriggeredAnimations[(int)EMivilinAnimTrigger.PokeLaugh] = Anims(AnimationManager.LorvalorAnimState.Dance);
        setup.TouchTriggers = new[] { new AnimationSetup.TouchTriggerList { Triggers = new[] { EMivilinAnimTrigger.Happy, EMivilinAnimTrigger.PokeLaugh } } };

        GameObject character = new GameObject("Character");
        character.transform.position = position;
        AnimationHelper helper = character.AddComponent<AnimationHelper>();
        helper.TouchCamera = touchCamera;
        helper.layerName = "Default";
        helper.animSetups = new[] { setup };
        helper.MivilinModels = new[] { (GameObject)Resources.Load("Prefabs/Character Model") };
        helper.TouchBoneNames = new[] { "Head", "Spine" };
        GameObject touch = (GameObject)Resources.Load("Prefabs/Character Touch");
        // TouchBoneNames and this Prefabs array both hold two entries in the same order, one touch
        // prefab per bone; the same loaded prefab fills both.
        helper.TouchPrefabs = new[] { new AnimationHelper.PrefabArray { Prefabs = new[] { touch, touch } } };
    }
}
