using System;
using GameCommon.Aptitude;
using UnityEngine;

/// <summary>
/// A practice question of the analysis level, with its own chart and the instructions shown after
/// it is answered.
/// </summary>
[Serializable]
public class AnalysisExampleQuestion {
    public NumericalReasoningChartQuestion item;
    public Sprite chartImage;
    public InstructionController answerMobileInstructions;
    public InstructionController answerDesktopInstructions;
}
