/*
 * Five cloud save choices; Pending is the zero value when unset.
 */
using UnityEngine;

public enum CloudAction
{
	Pending,
	Cancel,
	ReplaceCloudSave,
	SwitchToCloudSave,
    MergeCloudSave
}
