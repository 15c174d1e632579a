/*
 * Callback type that takes no arguments and returns a bool result.
 */
using UnityEngine;

public delegate bool DelayedAnalyticsFunc();
