/*
 * Transform helpers that search up the parent chain for a component of type T, starting with the
 * transform itself; both return default when none is found.
 */
using UnityEngine;

public static class ExtensionMethods
{
	public static T GetComponentInParentsRecursive<T>(this Transform tr) where T : Component
    {
        if(tr.TryGetComponent(out T comp))
        {
            return comp;
        }
        else
        {
            if(tr.parent == null) return default;
            else return GetComponentInParentsRecursive<T>(tr.parent);
        }
    }

	/// <summary>
	/// Keeps overwriting on each match, so the topmost one wins.
	/// </summary>
	public static T GetComponentInParentTop<T>(this Transform tr) where T : Component
    {
		T comp = default;
		do{
			if(tr.TryGetComponent(out T childcomp)){
				comp = childcomp;
			}
			tr = tr.parent;
		} while(tr != null);
		return comp;
    }
}
