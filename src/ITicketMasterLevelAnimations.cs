using System.Collections;

/// <summary>
/// The ticket master level's animations: level intro/outro, and the symbol and feedback shown at
/// the top or bottom position of a trial.
/// </summary>
public interface ITicketMasterLevelAnimations {
    IEnumerator LevelIntro();
    IEnumerator LevelOutro();
    IEnumerator ShowSymbol(TicketMasterTrial.Position position);
    IEnumerator HideSymbol(TicketMasterTrial.Position position);
    IEnumerator ShowCorrect(TicketMasterTrial.Position position);
    IEnumerator ShowIncorrect(TicketMasterTrial.Position position);
    IEnumerator ShowError(string message, TicketMasterTrial.Position position);
}
