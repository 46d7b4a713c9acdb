/*
 * Base class for page elements. Its Init does nothing, so calls to base.Init add no behavior.
 */
using UnityEngine;

public class ZombiepediaPageElement : MonoBehaviour
{
	public virtual void Init(ZombiepediaInitInfo info)
	{

	}
}
