using System.Collections;
using GameMetricsApi;
using UnityEngine;

/// <summary>
/// Shows a level's instruction boxes one after another, running the InstructionActions hooks.
/// </summary>
public class InstructionController : MonoBehaviour {

    public InstructionBox[] instructionBoxes;
    public InstructionActions instructionActions;

    /// <summary>
    /// Shows the boxes from startIndex on; actions, when given, replace instructionActions. Logs
    /// "instructions_shown"/"instructions_dismissed" for levelId, and each box index as
    /// "instruction" when logSteps is set.
    /// </summary>
    public IEnumerator ShowInstructions(string levelId, int startIndex = 0, InstructionActions actions = null, bool logSteps = false) {
        IAPI api = GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE.ContainsKey(levelId) ? SCAPI.aptitudeInstance : SCAPI.personalityInstance;
        actions = actions ?? instructionActions;

        gameObject.SetActive(true);
        api.Log("instructions_shown", levelId);

        if (actions != null) {
            actions.Setup();
        }

        for (int i = startIndex; i < instructionBoxes.Length; i++) {
            if (actions != null) {
                actions.DoInstruction(i, instructionBoxes[i]);
            }

            if (logSteps) {
                api.Log("instruction", levelId, i);
            }

            yield return instructionBoxes[i].Show();
        }

        if (actions != null) {
            actions.CleanUp();
        }

        api.Log("instructions_dismissed", levelId);
        gameObject.SetActive(false);
    }
}
