using UnityEngine;

/// <summary>
/// Base for game components; subclasses put their setup in OnHotFix rather than Start.
/// </summary>
public abstract class YJBehaviour : MonoBehaviour
{
    protected YJBehaviour() { }

    // no more start function, use OnHotFix to init in hot fix class.
    // because ios hot fix not support super function calling.
    protected virtual void Awake()
    {

    }

    protected virtual void OnHotFix()
    {
    }
    
    public virtual void Clear()
    {

    }

    /// <summary>
    /// Removes the whole GameObject, not only this component; Unity completes it at frame end.
    /// </summary>
    public virtual void KillGameObject()
    {
        Destroy(gameObject);
    }
}
