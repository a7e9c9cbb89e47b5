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

    /// <summary>
    /// Creates a manager on its own object, kept across scene loads.
    /// </summary>
    protected static T CreateResident<T>(string name) where T : YJManager
    {
        UnityEngine.GameObject go = new UnityEngine.GameObject(name);
        DontDestroyOnLoad(go);
        return go.AddComponent<T>();
    }
}
