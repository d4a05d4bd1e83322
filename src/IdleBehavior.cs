/// <summary>
/// The behaviour an AI starts with: it does nothing until InputAI.ChooseBehavior replaces it.
/// </summary>
public class IdleBehavior : AiBehavior
{
    public IdleBehavior(InputAI inputAI)
    {
        this.inputAI = inputAI;
        inputAI.aiState = AiState.Idle;
    }
}
