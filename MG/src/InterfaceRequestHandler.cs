/*
 * Base for request handlers; a non-empty result from Execute is logged as a warning.
 */
using UnityEngine;

public abstract class InterfaceRequestHandler
{
    public abstract string Execute(UIRequest request);

    public virtual void Init()
    {
        
    }
}
