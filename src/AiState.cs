/// <summary>
/// What an AI pilot is doing; Idle is value 0, so a new AI starts idle.
/// </summary>
public enum AiState
{
    Idle
}
