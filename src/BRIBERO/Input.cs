using System.Collections.Generic;
using UnityEngine;

namespace BRIBERO
{
    /// <summary>
    /// Touch input with swipe classification. Distances are fractions of the shorter screen
    /// side, so they feel alike at any resolution.
    /// </summary>
    public static class Input
    {
        private const float TapRadius = 0.02f;
        private const float SwipeLength = 0.08f;
        // A swipe has a direction when its longer axis is at least this many times the shorter.
        private const float DirectionDominance = 1.5f;
        private const int DebugTouchCount = 4;

        private class TrackedTouch
        {
            public Vector2 m_start;
            public bool m_leftTapRadius;
        }

        private static Dictionary<int, TrackedTouch> s_tracked = new Dictionary<int, TrackedTouch>();
        private static TouchInfo[] s_frameTouches = new TouchInfo[0];
        private static int s_frame = -1;
        private static Vector2 s_lastMousePosition;

        /// <summary>
        /// True on the frame the debug key (back quote) goes down, or when a fourth finger
        /// touches the screen.
        /// </summary>
        public static bool DebugKey
        {
            get
            {
                if (UnityEngine.Input.GetKeyDown(KeyCode.BackQuote))
                {
                    return true;
                }

                Touch[] touches = UnityEngine.Input.touches;
                return touches.Length >= DebugTouchCount && touches[touches.Length - 1].phase == TouchPhase.Began;
            }
        }

        /// <summary>
        /// The touches of this frame. With no touches the left mouse button stands in as touch 0.
        /// Several calls in one frame give the same answer.
        /// </summary>
        public static TouchInfo[] ComputeTouchInfo()
        {
            if (s_frame != UnityEngine.Time.frameCount)
            {
                s_frame = UnityEngine.Time.frameCount;
                s_frameTouches = ReadTouches();
            }

            return (TouchInfo[])s_frameTouches.Clone();
        }

        private static TouchInfo[] ReadTouches()
        {
            List<TouchInfo> result = new List<TouchInfo>();
            Touch[] touches = UnityEngine.Input.touches;

            if (touches.Length > 0)
            {
                foreach (Touch touch in touches)
                {
                    result.Add(Classify(touch.fingerId, touch.phase, touch.position));
                }
            }
            else
            {
                Vector2 mouse = UnityEngine.Input.mousePosition;
                if (UnityEngine.Input.GetMouseButtonDown(0))
                {
                    result.Add(Classify(0, TouchPhase.Began, mouse));
                }
                else if (UnityEngine.Input.GetMouseButtonUp(0))
                {
                    result.Add(Classify(0, TouchPhase.Ended, mouse));
                }
                else if (UnityEngine.Input.GetMouseButton(0))
                {
                    result.Add(Classify(0, mouse != s_lastMousePosition ? TouchPhase.Moved : TouchPhase.Stationary, mouse));
                }
                s_lastMousePosition = mouse;
            }

            return result.ToArray();
        }

        private static TouchInfo Classify(int index, TouchPhase phase, Vector2 position)
        {
            TrackedTouch tracked;
            // A touch first seen after it began (or a restarted finger) starts from here.
            if (phase == TouchPhase.Began || !s_tracked.TryGetValue(index, out tracked))
            {
                tracked = new TrackedTouch { m_start = position };
                s_tracked[index] = tracked;
            }

            bool ended = phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
            if (ended)
            {
                s_tracked.Remove(index);
            }

            float screen = Mathf.Max(1.0f, Mathf.Min(Screen.width, Screen.height));
            Vector2 moved = (position - tracked.m_start) / screen;
            float distance = moved.magnitude;

            if (distance > TapRadius)
            {
                tracked.m_leftTapRadius = true;
            }

            TouchInfo.SwipePhaseEnum swipe;
            if (!tracked.m_leftTapRadius)
            {
                swipe = ended ? TouchInfo.SwipePhaseEnum.NotSwipe : TouchInfo.SwipePhaseEnum.Undecided;
            }
            else if (distance < SwipeLength)
            {
                swipe = TouchInfo.SwipePhaseEnum.SmallSwipe;
            }
            else
            {
                float x = Mathf.Abs(moved.x);
                float y = Mathf.Abs(moved.y);
                if (x >= y * DirectionDominance)
                {
                    swipe = moved.x > 0 ? TouchInfo.SwipePhaseEnum.IsSwipeRight : TouchInfo.SwipePhaseEnum.IsSwipeLeft;
                }
                else if (y >= x * DirectionDominance)
                {
                    swipe = moved.y > 0 ? TouchInfo.SwipePhaseEnum.IsSwipeUp : TouchInfo.SwipePhaseEnum.IsSwipeDown;
                }
                else
                {
                    swipe = TouchInfo.SwipePhaseEnum.LongEnoughToBeASwipe;
                }
            }

            return new TouchInfo { Index = index, Phase = phase, Position = position, SwipePhase = swipe };
        }
    }
}
