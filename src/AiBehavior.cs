/// <summary>
/// One behaviour of an AI input. InputAI calls UpdateTarget every frame, UpdateState when the fleet
/// manager gives the AI its tick, LateUpdateState after the frame, and EndBehavior just before it
/// switches to another behaviour. Every hook is empty, so a behaviour overrides only what it needs.
/// </summary>
public class AiBehavior
{
    public InputAI inputAI;

    public virtual void UpdateTarget()
    {
    }

    public virtual void UpdateState()
    {
    }

    public virtual void LateUpdateState()
    {
    }

    public virtual void EndBehavior()
    {
    }
}
