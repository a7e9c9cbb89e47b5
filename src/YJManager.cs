public abstract class YJManager : YJBehaviour
{
	protected YJManager() { }

	/// <summary>
	/// Overrides here call base so the Awake chain up to YJBehaviour keeps running.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
	}

	protected virtual void OnDestroy()
	{
        
    }

    public override void Clear()
    {
        base.Clear();
    }
}
