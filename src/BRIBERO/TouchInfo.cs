using UnityEngine;

namespace BRIBERO
{
    /// <summary>
    /// One touch (or the mouse as touch 0) this frame, with how far it has gone towards a swipe.
    /// </summary>
    public class TouchInfo
    {
        /// <summary>
        /// NotSwipe: a touch that ended without leaving the tap radius. Undecided: still down,
        /// inside the tap radius. SmallSwipe: out of the tap radius but shorter than a swipe.
        /// LongEnoughToBeASwipe: swipe length but no clear direction. IsSwipeX: swipe length
        /// mostly in that direction. Once a touch leaves the tap radius it stays a swipe.
        /// </summary>
        public enum SwipePhaseEnum
        {
            NotSwipe,
            Undecided,
            SmallSwipe,
            LongEnoughToBeASwipe,
            IsSwipeUp,
            IsSwipeDown,
            IsSwipeLeft,
            IsSwipeRight
        }

        /// <summary>
        /// The engine's finger id; 0 for the mouse.
        /// </summary>
        public int Index { get; set; }
        public TouchPhase Phase { get; set; }
        /// <summary>
        /// Screen pixels, origin at the bottom left.
        /// </summary>
        public Vector2 Position { get; set; }
        public SwipePhaseEnum SwipePhase { get; set; }
    }
}
