using UnityEngine;

/// <summary>
/// Per-level hooks an InstructionController runs while it shows its boxes.
/// </summary>
public abstract class InstructionActions : MonoBehaviour {

    /// <summary>
    /// Before the first box is shown.
    /// </summary>
    public virtual void Setup() {}

    /// <summary>
    /// When the box with this index is shown.
    /// </summary>
    public virtual void DoInstruction(int instructionIndex, InstructionBox instructionBox) {}

    /// <summary>
    /// After the last box is dismissed.
    /// </summary>
    public virtual void CleanUp() {}
}
